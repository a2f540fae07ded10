/*
 * Holds the outcome of a certificate check: a pass/fail flag, the certificate, the exception
 * behind the outcome and its text, plus separate slots for a signature algorithm name and for
 * exceptions from signature-algorithm and key-length checks. The constructor fills the first three
 * and builds the text right away when an exception is given. Every other value is set through
 * setters. CreateThrowableMessage turns an exception into that text. GetThrowableMessage also
 * calls it lazily when no text is stored.
 */
using System;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto;

namespace jp.or.telredor.ebidfw.common.utility {

	/// <summary>
	///	[部 品 名]  検証証明書有効性検証結果クラス
	/// 
	///  [概  要]  検証証明書の有効性検証結果を格納するクラス
	///
	/// </summary>
	public class VerifyCertResult {
		private bool result;
		private System.Exception throwable;
		private System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;
		/// <summary>
		/// Cached text of throwable. It is filled by the constructor, by SetThrowableMessage, or
		/// lazily by GetThrowableMessage.
		/// </summary>
		private string throwableMessage;

		private string signatureAlgorithm;
		private System.Exception signatureAlgorithmThrowable;
		private System.Exception keyLengthThrowable;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="argResult"></param>
		/// <param name="argThrowable"></param>
		/// <param name="argCertificate"></param>
		public VerifyCertResult(bool argResult, System.Exception argThrowable, System.Security.Cryptography.X509Certificates.X509Certificate2 argCertificate) {
			result      = argResult;
			throwable   = argThrowable;
			certificate = argCertificate;

			// With a null exception, no text is built and throwableMessage stays null.
			if (throwable != null) {
				SetThrowableMessage(CreateThrowableMessage(throwable));
			}
		}

		/// <summary> 検証結果格納領域に指定された情報を設定する </summary>
		///
		/// <param name="argResult">検証結果</param>
		public void SetResult(bool argResult) {
			result = argResult;
		}

		/// <summary> 検証結果情報を返却する </summary>
		///
		/// <returns>検証結果</returns>
		public bool GetResult() {
			return result;
		}

		/// <summary> throwable格納領域に指定された情報を設定する </summary>
		///
		/// <param name="argThrowable">throwable</param>
		public void SetThrowable(System.Exception argThrowable) {
			// This does not touch throwableMessage. Text built for an earlier exception is still
			// returned until SetThrowableMessage(null) lets GetThrowableMessage rebuild it from
			// the new exception.
			throwable = argThrowable;
		}

		/// <summary> throwable情報を返却する </summary>
		///
		/// <returns>throwableの値</returns>
		public System.Exception GetThrowable() {
			return throwable;
		}

		/// <summary> 検証証明書格納領域に指定された情報を設定する </summary>
		///
		/// <param name="argCertificate">検証証明書</param>
		public void SetX509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 argCertificate) {
			certificate = argCertificate;
		}

		/// <summary> 検証証明書情報を返却する </summary>
		///
		/// <returns>検証証明書</returns>
		public System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificate() {
			return certificate;
		}

		/// <summary> throwableメッセージ格納領域に指定された情報を設定する </summary>
		///
		/// <param name="argThrowableMessage">throwableメッセージ</param>
		public void SetThrowableMessage(string argThrowableMessage) {
			throwableMessage = argThrowableMessage;
		}

		/// <summary> throwableメッセージ情報を返却する </summary>
		///
		/// <returns>throwableメッセージの値</returns>
		public string GetThrowableMessage() {
			// Any stored text, even an empty string, is returned as is. Text is rebuilt only when
			// it is null and an exception is present. With both null, the result is null.
			if (throwableMessage == null && throwable != null) {
				throwableMessage = CreateThrowableMessage(throwable);
			}
			return throwableMessage;
		}

		/// <summary>
		/// 署名アルゴリズム設定を行う。
		/// </summary>
		/// <param name="argSignatureAlgorithm">署名アルゴリズム</param>
		public void SetSignatureAlgorithm(string argSignatureAlgorithm) {
			signatureAlgorithm = argSignatureAlgorithm;
		}

		/// <summary>
		/// 署名アルゴリズム取得を行う。
		/// </summary>
		/// <returns>署名アルゴリズム</returns>
		public string GetSignatureAlgorithm() {
			return signatureAlgorithm;
		}

		/// <summary>
		/// 署名アルゴリズム例外設定を行う。
		/// </summary>
		/// <param name="argSignatureAlgorithmThrowable">署名アルゴリズム例外</param>
		public void SetSignatureAlgorithmThrowable(System.Exception argSignatureAlgorithmThrowable) {
			signatureAlgorithmThrowable = argSignatureAlgorithmThrowable;
		}

		/// <summary>
		/// 署名アルゴリズム例外取得を行う。
		/// </summary>
		/// <returns>署名アルゴリズム例外</returns>
		public System.Exception GetSignatureAlgorithmThrowable() {
			return signatureAlgorithmThrowable;
		}

		/// <summary>
		/// 鍵長例外設定を行う。
		/// </summary>
		/// <param name="argKeyLengthThrowable">鍵長例外</param>
		public void SetKeyLengthThrowable(System.Exception argKeyLengthThrowable) {
			keyLengthThrowable = argKeyLengthThrowable;
		}

		/// <summary>
		/// 鍵長例外取得を行う。
		/// </summary>
		/// <returns>鍵長例外</returns>
		public System.Exception GetKeyLengthThrowable() {
			return keyLengthThrowable;
		}

		/// <summary>
		/// throwableメッセージを作成して返す
		/// </summary>
		/// <param name="argThrowable">throwable</param>
		/// <returns>throwableメッセージの値</returns>
		public static string CreateThrowableMessage(System.Exception argThrowable) {
			System.Text.StringBuilder message = new System.Text.StringBuilder();

			// For a ComponentException, the code derived from its detail exception chooses the
			// wording.
			if (argThrowable is ComponentException) {
				int tmpErrorCode = EbEncryptionMessage.GetCode(((ComponentException)argThrowable).GetDetailException());

				// When the code is 9999, the full ToString of the exception is used. Any other
				// code gives the looked-up message with the code in parentheses, e.g. code 12
				// yields "<message>(12)".
				if (tmpErrorCode == 9999) {
					message.Append(argThrowable.ToString());
				} else {
					message.Append(EbEncryptionMessage.GetMessage(tmpErrorCode));
					message.Append("(" + tmpErrorCode + ")");
				}
			} else {
				// Any other exception uses ToString, which in .NET includes the type name, the
				// message and the stack trace.
				message.Append(argThrowable.ToString());
			}

			return message.ToString();
		}
	}
}
