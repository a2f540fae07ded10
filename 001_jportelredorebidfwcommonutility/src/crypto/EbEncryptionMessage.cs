/*
 * Maps exceptions to numeric error codes and Japanese messages using the exception's simple type
 * name, and turns codes back into messages. A single lazily created shared instance holds two
 * dictionaries filled by Init. Every static entry point builds that instance under a lock on first
 * use and then reads from it. CreateException combines both lookups into a ComponentException.
 * Codes fall into ranges: single digits for general failures, the 1000s for cryptography and
 * certificates, the 2000s for XML, the 3000s for devices, and 9999 for anything unmatched.
 */
using System;
using System.Collections.Generic;
using jp.or.telredor.ebidfw.common.utility.crypto;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// エラーコードとエラーメッセージを管理するクラス
    /// </summary>
    public class EbEncryptionMessage
    {
        /// <summary>
        /// Java標準
        /// クラス名が見つからない
        /// </summary>
        public static readonly int ErrorClassNotFound = 1;

        /// <summary>
        /// Java標準
        /// クラスにアクセスできない
        /// </summary>
        public static readonly int ErrorIllegalAccess = 2;

        /// <summary>
        /// Java標準
        /// クラスをインスタンス化できない
        /// </summary>
        public static readonly int ErrorInstantination = 3;

        /// <summary>
        /// Java標準
        /// 入出力に失敗した
        /// </summary>
        public static readonly int ErrorIoException = 4;

        /// <summary>
        /// Java標準
        /// ファイルが見つからない
        /// </summary>
        public static readonly int ErrorFileNotFound = 5;

        /// <summary>
        /// 文字コードの操作に失敗した
        /// </summary>
        public static readonly int ErrorEncoer = 6;

        /// <summary>
        /// Java暗号化
        /// 暗号アルゴリズムが利用できない
        /// </summary>
        public static readonly int ErrorNoSuchAlgorithm = 1001;

        /// <summary>
        /// Java暗号化
        /// 暗号プロバイダが利用できない
        /// </summary>
        public static readonly int ErrorNoSuchProvider = 1002;

        /// <summary>
        /// Java暗号化
        /// 暗号鍵が不正である
        /// </summary>
        public static readonly int ErrorInvalidKey = 1003;

        /// <summary>
        /// Java暗号化
        /// 暗号鍵仕様が不正である
        /// </summary>
        public static readonly int ErrorInvalidKeySpec = 1004;

        /// <summary>
        /// Java暗号化
        /// 証明書の操作に失敗した
        /// </summary>
        public static readonly int ErrorCertificate = 1005;

        /// <summary>
        /// Java暗号化
        /// 証明書の有効期限が切れている
        /// </summary>
        public static readonly int ErrorCertificateExpired = 1006;

        /// <summary>
        /// Java暗号化
        /// 証明書がまだ有効になっていない
        /// </summary>
        public static readonly int ErrorCertificateNotYetValid = 1007;

        /// <summary>
        /// Java暗号化
        /// 証明書の符号化に失敗した
        /// </summary>
        public static readonly int ErrorCertificateEncoding = 1008;

        /// <summary>
        /// Java暗号化
        /// 署名の操作に失敗した
        /// </summary>
        public static readonly int ErrorSignature = 1009;

        /// <summary>
        /// Java暗号化
        /// 暗号認証ブロック長が不正である
        /// </summary>
        public static readonly int ErrorIllegalBlockSize = 1010;

        /// <summary>
        /// Java暗号化
        /// 暗号認証ブロックパディングが不正である
        /// </summary>
        public static readonly int ErrorBadPadding = 1011;

        /// <summary>
        /// Java暗号化
        /// パディングアルゴリズムが利用できない
        /// </summary>
        public static readonly int ErrorNoSuchPadding = 1012;

        /// <summary>
        /// Java暗号化
        /// 証明書失効リスト（CRL）の操作に失敗した
        /// </summary>
        public static readonly int ErrorCrl = 1013;

        /// <summary>
        /// EB/ID文書
        /// 指定された証明書が証明書失効リストに登録されている
        /// </summary>
        public static readonly int ErrorCertificateInCrl = 1014;

        /// <summary>
        /// EB/ID文書
        /// 暗号アルゴリズムの利用期限が切れている
        /// </summary>
        public static readonly int ErrorAlgorithmExpired = 1015;

        /// <summary>
        /// EB/ID文書
        /// 暗号アルゴリズムがまだ利用可能になっていない
        /// </summary>
        public static readonly int ErrorAlgorithmNotYetValid = 1016;

        /// <summary>
        /// EB/ID文書
        /// 指定された鍵長の利用期限が切れている
        /// </summary>
        public static readonly int ErrorKeyLengthExpired = 1017;

        /// <summary>
        /// EB/ID文書
        /// 指定された鍵長がまだ利用可能になっていない
        /// </summary>
        public static readonly int ErrorKeyLengthNotYetValid = 1018;

        /// <summary>
        /// EB/ID文書
        /// ネットワークならびに証明書・証明書失効リスト等の入出力に関連する障害が発生した
        /// </summary>
        public static readonly int ErrorCertificateIo = 1019;

        /// <summary>
        /// EB/ID文書
        /// 証明書の有効性が検証できない（期限切れ，失効，CA信頼不足）
        /// </summary>
        public static readonly int ErrorCertPath = 1020;

        /// <summary>
        /// Java文書
        /// XML文書が不正である
        /// </summary>
        public static readonly int ErrorSax = 2001;

        /// <summary>
        /// Java文書
        /// パーサの環境が正しくない
        /// </summary>
        public static readonly int ErrorParserConfiguration = 2002;

        /// <summary>
        /// デバイス
        /// デバイス操作に失敗した
        /// </summary>
        public static readonly int ErrorDevice = 3001;

        /// <summary>
        /// デバイス
        /// ログイン操作に失敗した
        /// </summary>
        public static readonly int ErrorLoginFailed = 3002;

        /// <summary>
        /// その他
        /// 不明なエラー
        /// </summary>
        public static readonly int ErrorUnknown = 9999;

        /// <summary>
        /// Both maps are filled with the same 30 keys, which are exception type names as returned
        /// by GetType().Name, without the namespace.
        /// </summary>
        internal Dictionary<string, string> messageMap;
        /// <summary>
        /// Each key has its own code, but some messages repeat (IllegalBlockSize and BadPadding
        /// share one text, as do the four period errors), so only the code tells those cases apart.
        /// </summary>
        internal Dictionary<string, int> codeMap;

        /// <summary>
        /// Volatile, so threads that skip the lock see the reference only as published after Init
        /// has filled the maps.
        /// </summary>
        static volatile EbEncryptionMessage msg;
        static object thislock = new object();

        /// <summary>
        /// Construction clears the shared reference; the static accessors assign msg only after
        /// constructing and initialising, so their own publication is unaffected.
        /// </summary>
        internal EbEncryptionMessage()
        {
            msg = null;
        }

        internal void Init()
        {
            // New dictionaries are created on each call, so a second Init rebuilds the maps
            // instead of failing on the repeated Add calls.
            messageMap = new Dictionary<string, string>();
            messageMap.Add("ClassNotFoundException", "クラス名が見つかりません。");
            messageMap.Add("IllegalAccessException", "クラスにアクセスできません。");
            messageMap.Add("InstantiationException", "クラスをインスタンス化できません。");
            messageMap.Add("IOException", "データの入出力に失敗しました。");
            messageMap.Add("FileNotFoundException", "ファイルが見つかりません。");
            messageMap.Add("EncoderException", "データのエンコードまたはデコードに失敗しました。");
            messageMap.Add("NoSuchAlgorithmException", "使用不可能なアルゴリズムが要求されました。");
            messageMap.Add("NoSuchProviderException", "使用不可能なプロバイダが要求されました。");
            messageMap.Add("InvalidKeyException", "無効な符号化、長さの誤り、未初期化など鍵が無効です。");
            messageMap.Add("InvalidKeySpecException", "鍵仕様が正しくありません。");
            messageMap.Add("CertificateException", "証明書の操作に失敗しました。");
            messageMap.Add("CertificateExpiredException", "証明書の有効期限が切れています。");
            messageMap.Add("CertificateNotYetValidException", "証明書がまだ有効になっていません。");
            messageMap.Add("CertificateEncodingException", "証明書の符号化に失敗しました。");
            messageMap.Add("SignatureException", "署名または署名検証に失敗しました。");
            messageMap.Add("IllegalBlockSizeException", "暗号化または復号に失敗しました。");
            messageMap.Add("BadPaddingException", "暗号化または復号に失敗しました。");
            messageMap.Add("NoSuchPaddingException", "パディングアルゴリズムが見つかりません。");
            messageMap.Add("CrlException", "証明書失効リストの解析に失敗しました。");
            messageMap.Add("EbEncryptionCRLException", "証明書失効リストに証明書が登録されています。");
            messageMap.Add("EbAlgorithmExpiredException", "暗号アルゴリズム利用期間外です。");
            messageMap.Add("EbAlgorithmNotYetValidException", "暗号アルゴリズム利用期間外です。");
            messageMap.Add("EbKeyLengthExpiredException", "暗号アルゴリズム利用期間外です。");
            messageMap.Add("EbKeyLengthNotYetValidException", "暗号アルゴリズム利用期間外です。");
            messageMap.Add("EbCertificateIOException", "ネットワークもしくは証明書・証明書失効リスト等の入出力に関連する障害が発生しました。");
            messageMap.Add("EbCertPathException", "証明書の有効性が検証できません。");
            messageMap.Add("SAXException", "XML文書が不正です。");
            messageMap.Add("ParserConfigurationException", "パーサの環境が正しくありません。");
            messageMap.Add("EbEncryptionDeviceException", "デバイスが使用できません。");
            messageMap.Add("EbEncryptionLoginFailedException", "ログインに失敗しました。");

            codeMap = new Dictionary<string, int>();
            codeMap.Add("ClassNotFoundException", ErrorClassNotFound);
            codeMap.Add("IllegalAccessException", ErrorIllegalAccess);
            codeMap.Add("InstantiationException", ErrorInstantination);
            codeMap.Add("IOException", ErrorIoException);
            codeMap.Add("FileNotFoundException", ErrorFileNotFound);
            codeMap.Add("EncoderException", ErrorEncoer);
            codeMap.Add("NoSuchAlgorithmException", ErrorNoSuchAlgorithm);
            codeMap.Add("NoSuchProviderException", ErrorNoSuchProvider);
            codeMap.Add("InvalidKeyException", ErrorInvalidKey);
            codeMap.Add("InvalidKeySpecException", ErrorInvalidKeySpec);
            codeMap.Add("CertificateException", ErrorCertificate);
            codeMap.Add("CertificateExpiredException", ErrorCertificateExpired);
            codeMap.Add("CertificateNotYetValidException", ErrorCertificateNotYetValid);
            codeMap.Add("CertificateEncodingException", ErrorCertificateEncoding);
            codeMap.Add("SignatureException", ErrorSignature);
            codeMap.Add("IllegalBlockSizeException", ErrorIllegalBlockSize);
            codeMap.Add("BadPaddingException", ErrorBadPadding);
            codeMap.Add("NoSuchPaddingException", ErrorNoSuchPadding);
            codeMap.Add("CrlException", ErrorCrl);
            codeMap.Add("EbEncryptionCRLException", ErrorCertificateInCrl);
            codeMap.Add("EbAlgorithmExpiredException", ErrorAlgorithmExpired);
            codeMap.Add("EbAlgorithmNotYetValidException", ErrorAlgorithmNotYetValid);
            codeMap.Add("EbKeyLengthExpiredException", ErrorKeyLengthExpired);
            codeMap.Add("EbKeyLengthNotYetValidException", ErrorKeyLengthNotYetValid);
            codeMap.Add("EbCertificateIOException", ErrorCertificateIo);
            codeMap.Add("EbCertPathException", ErrorCertPath);
            codeMap.Add("SAXException", ErrorSax);
            codeMap.Add("ParserConfigurationException", ErrorParserConfiguration);
            codeMap.Add("EbEncryptionDeviceException", ErrorDevice);
            codeMap.Add("EbEncryptionLoginFailedException", ErrorLoginFailed);
        }

        internal string GetMessageFromCode(int argMessageCode)
        {
            decimal msgCode = argMessageCode;
            // This is the fallback text when the code is not in codeMap; in that case the code is
            // appended, so 42 gives "エラーが発生しました。[42]".
            string message = "エラーが発生しました。";

            // ContainsValue scans every entry. ErrorUnknown (9999) is not one of the values, so it
            // also takes the fallback branch.
            if (codeMap.ContainsValue(argMessageCode))
            {
                // Walks the messageMap keys and reads codeMap with the same key, which cannot miss
                // because both maps share their keys. Codes are unique, so the first match is the
                // only one. A known code returns its message without the code appended.
                foreach (string key in messageMap.Keys)
                {
                    msgCode = codeMap[key];
                    if (msgCode == argMessageCode)
                    {
                        message = messageMap[key];
                        break;
                    }
                }
            }
            else
            {
                message = message + "[" + msgCode + "]";
            }
            return message;
        }

        internal string GetMessageFromThrowable(Exception argThrowable)
        {
            string message = null;
            // Only the simple type name is compared, so System.IO.FileNotFoundException matches
            // the "FileNotFoundException" entry, while a subclass with its own name gets the
            // generic text. A null argThrowable throws NullReferenceException here.
            string exception = argThrowable.GetType().Name;
            if (messageMap.ContainsKey(exception))
            {
                message = messageMap[exception];
            }
            else
            {
                message = "エラーが発生しました。";
            }

            // The exception's own Message is always appended in brackets: an IOException with
            // Message "disk" gives "データの入出力に失敗しました。[disk]".
            return message + "[" + argThrowable.Message + "]";
        }

        internal int GetCodeFromThrowable(Exception argThrowable)
        {

            string exception = argThrowable.GetType().Name;
            // Any type name not in codeMap, including subclasses of the listed exceptions, yields
            // 9999.
            int code = ErrorUnknown;
            if (codeMap.ContainsKey(exception))
            {
                code = codeMap[exception];
            }
            return code;
        }

        /// <summary>
        /// Double-checked lazy creation; msg is assigned only after Init has filled the maps, so
        /// another thread that passes the outer null check sees them filled.
        /// </summary>
        public static string GetMessage(Exception argThrowable)
        {
            if (msg == null)
            {
                lock (thislock)
                {
                    if (msg == null)
                    {
                        EbEncryptionMessage created = new EbEncryptionMessage();
                        created.Init();
                        msg = created;
                    }
                }
            }
            return msg.GetMessageFromThrowable(argThrowable);
        }

        /// <summary>
        /// Uses the same lock-guarded lazy creation as GetMessage(Exception); whichever entry point
        /// runs first builds the shared instance.
        /// </summary>
        public static int GetCode(Exception argThrowable)
        {
            if (msg == null)
            {
                lock (thislock)
                {
                    if (msg == null)
                    {
                        EbEncryptionMessage created = new EbEncryptionMessage();
                        created.Init();
                        msg = created;
                    }
                }
            }
            return msg.GetCodeFromThrowable(argThrowable);
        }

        /// <summary>
        /// Same lazy creation as above, followed by a lookup by code rather than by exception.
        /// </summary>
        public static string GetMessage(int argMessageCode)
        {
            if (msg == null)
            {
                lock (thislock)
                {
                    if (msg == null)
                    {
                        EbEncryptionMessage created = new EbEncryptionMessage();
                        created.Init();
                        msg = created;
                    }
                }
            }
            return msg.GetMessageFromCode(argMessageCode);
        }

        /// <summary>
        /// Same lazy creation as above; both the message and the code are taken from the one shared
        /// instance.
        /// </summary>
        public static jp.or.telredor.ebidfw.common.exception.ComponentException CreateException(string argMessage, string argClassName, Exception argThrowable)
        {
            if (msg == null)
            {
                lock (thislock)
                {
                    if (msg == null)
                    {
                        EbEncryptionMessage created = new EbEncryptionMessage();
                        created.Init();
                        msg = created;
                    }
                }
            }
            // The message reads "<mapped text>[<exception message>](<argMessage>)". For example, a
            // SignatureException with Message "bad" and argMessage "step1" gives
            // "署名または署名検証に失敗しました。[bad](step1)" with code 1009, passed along with the original
            // exception.
            return new jp.or.telredor.ebidfw.common.exception.ComponentException(msg.GetMessageFromThrowable(argThrowable) + "(" + argMessage + ")", argClassName, msg.GetCodeFromThrowable(argThrowable), argThrowable);
        }
    }
}
