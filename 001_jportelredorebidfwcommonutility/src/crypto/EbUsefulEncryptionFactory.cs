/*
 * Builds an EbUsefulEncryption by creating a kit object from a class name and wrapping it in
 * EbDefaultUsefulEncryption. The parameterless GetInstance reads the kit class name and a second
 * setting from the environment, falling back to built-in defaults, and passes both to the
 * two-argument overload. That overload uses a (string, string) constructor of the kit only when
 * one exists and the second setting splits on '|' into at least two parts. Otherwise it falls back
 * to the one-argument overload, which creates the kit through its parameterless constructor. A
 * failure inside either try block is rethrown as ComponentException, with its message and code
 * taken from EbEncryptionMessage.
 */
using jp.or.telredor.ebidcore.common.utility.environment;
using jp.or.telredor.ebidfw.common.exception;
using System;
using System.Reflection;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
	/// <para>コンポーネントのインスタンスを生成するファクトリを提供する .</para>
	/// <para>下記の順序でEbUsefulEncryptionインスタンスを生成する .</para>
	/// <ol>
	///   <li>システムプロパティまたは動的なfca.propertiesから、キー"EbUsefulEncryptionFactory.UsefulEncryptionKitClassName"でクラス名の取得を試みる .</li>
	///   <li>取得できたときはそのクラス名のEbUsefulEncryptionKitをリフレクションにて生成する .</li>
	///   <li>取得できないときはデフォルトのクラス名から生成を試みる .</li>
	///   <li>取得できたときはそのクラス名のEbUsefulEncryptionKitをリフレクションにて生成する .</li>
	///   <li>生成したEbUsefulEncryptionKitからEbDefaultUsefulEncryptionのインスタンスを生成する .</li>
	/// </ol>
	/// </summary>
    public class EbUsefulEncryptionFactory
    {
        /// <summary>
        /// 例外メッセージに使用するクラス名.
        /// </summary>
        private static readonly string className = "EbUsefulEncryptionFactory";

        /// <summary>
        /// EbUsefulEncryptionInterfaceのクラス名を取得するための環境変数名.
        /// </summary>
        public static readonly string EnvironmentKeyNameKitClassname = "EbUsefulEncryptionFactory.UsefulEncryptionKitClassName";

        /// <summary>
        /// EbEncryptionUtilsのクラス名を取得するための環境変数名.
        /// </summary>
        public static readonly string EnvironmentKeyNameEncryptionUtilsClassname = "EbUsefulEncryptionFactory.EncryptionUtilsClassName";

        /// <summary>
        /// デフォルトのEbXMLUsefulEncryptionKitのクラス名.
        /// </summary>
        public static readonly string DefaultKitClassname = "jp.or.telredor.ebidfw.common.utility.crypto.EbXMLUsefulEncryptionKit";

        /// <summary>
        /// デフォルトのEbDefaultEncryptionUtilsのクラス名.
        /// </summary>
        public static readonly string DefaultEncryptionUtilsClassname = "jp.or.telredor.ebidfw.common.utility.crypto.EbDefaultEncryptionUtils";

        /// <summary>
        /// コンストラクタ . 指定のファクトリ使用すること .
        /// </summary>
        internal EbUsefulEncryptionFactory() { }

        /// <summary>
        /// EbDefaultUsefulEncryptionのインスタンスを取得する .
        /// </summary>
        /// <returns>EbDefaultUsefulEncryptionのインスタンス</returns>
        /// <exception cref="EbException">EBCoreException 取得できなかったとき、EBCreateComponentException 取得またはインスタンス化での失敗時</exception>
        public static EbUsefulEncryption GetInstance()
        {
            EbResourceBundleDataAccess dataAccess = new EbResourceBundleDataAccess();

            // The default class name is passed as the fallback argument of the lookup below.
            string kitClassname = DefaultKitClassname;
            if (dataAccess != null)
            {
                kitClassname = dataAccess.GetEnvironment(EnvironmentKeyNameKitClassname, kitClassname);
            }

            // The second setting is also fed to the constructor as two '|'-separated strings, not
            // only used as a class name.
            String encryptionUtilsClassname = DefaultEncryptionUtilsClassname;
            if (dataAccess != null)
            {
                encryptionUtilsClassname = dataAccess.GetEnvironment(EnvironmentKeyNameEncryptionUtilsClassname, encryptionUtilsClassname);
            }

            // Both values go to the two-argument overload, which chooses between the (string,
            // string) constructor and the parameterless path.
            return GetInstance(kitClassname, encryptionUtilsClassname);
        }

        /// <summary>
        /// EbDefaultUsefulEncryptionのインスタンスを取得する .
        /// </summary>
        /// <param name="argUsefulEncryptionKitClassName">使用するKitのクラス名</param>
        /// <returns>EbDefaultUsefulEncryptionのインスタンス</returns>
        /// <exception cref="EbException">EBCreateComponentException インスタンス化での失敗時</exception>
        public static EbUsefulEncryption GetInstance(string argUsefulEncryptionKitClassName)
        {
            EbUsefulEncryptionKit kit = null;

            try
            {
                // CreateInstance only searches this assembly and returns null for an unknown name,
                // which is reported as a TypeLoadException.
                kit = ((EbUsefulEncryptionKit)Assembly.GetExecutingAssembly().CreateInstance(argUsefulEncryptionKitClassName)) ?? throw new TypeLoadException(argUsefulEncryptionKitClassName);
            }
            catch (Exception e)
            {
                // The kit class name is appended in parentheses so the message names the type that
                // failed, and the original exception is kept as the inner exception.
                string message = EbEncryptionMessage.GetMessage(e) + "(" + argUsefulEncryptionKitClassName + ")";
                int code = EbEncryptionMessage.GetCode(e);
                throw new ComponentException(message, className, code, e);
            }

            return new EbDefaultUsefulEncryption(kit);
        }

        /// <summary>
        /// EbDefaultUsefulEncryptionのインスタンスを取得する .
        /// </summary>
        /// <param name="argUsefulEncryptionKitClassName">使用するKitのクラス名</param>
        /// <param name="argEncryptionUtilsClassName">使用するEncryptionUtilsのクラス名</param>
        /// <returns>EbDefaultUsefulEncryptionのインスタンス</returns>
        /// <exception cref="EbException">EBCreateComponentException インスタンス化での失敗時</exception>
        public static EbUsefulEncryption GetInstance(string argUsefulEncryptionKitClassName, string argEncryptionUtilsClassName)
        {
            EbUsefulEncryptionKit kit = null;

            try
            {
                // Type.GetType resolves a name that is not assembly-qualified only in the calling
                // assembly or the core library. An unknown name gives null, so GetConstructor
                // throws NullReferenceException, which the catch reports.
                var contractor = System.Type.GetType(argUsefulEncryptionKitClassName).GetConstructor(new Type[] { typeof(string), typeof(string) });
                if (contractor == null)
                {
                    // This fallback runs inside the try, so a ComponentException from the
                    // one-argument overload is caught and wrapped again below.
                    return GetInstance(argUsefulEncryptionKitClassName);
                }

                var str = new string[] { "|" };
                // Example: "a|b|c" splits into three parts and only "a" and "b" are used; "a"
                // alone gives one part and takes the fallback. A null setting throws here and is
                // reported by the catch.
                string[] spilt = argEncryptionUtilsClassName.Split(str, StringSplitOptions.None);
                if (spilt.Length < 2)
                {
                    return GetInstance(argUsefulEncryptionKitClassName);
                }

                // The parts are passed in order as the constructor's first and second arguments.
                kit = ((EbUsefulEncryptionKit)contractor.Invoke(new object[] { spilt[0], spilt[1] }));
            }
            catch (Exception e)
            {
                string message = EbEncryptionMessage.GetMessage(e) + "(" + argUsefulEncryptionKitClassName + ")";
                int code = EbEncryptionMessage.GetCode(e);
                throw new ComponentException(message, className, code, e);
            }

            // Kits from either constructor path are wrapped in the same way.
            return new EbDefaultUsefulEncryption(kit);
        }
    }
}
