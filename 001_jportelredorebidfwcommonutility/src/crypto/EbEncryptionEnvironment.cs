/*
 * Reads settings for the encryption utilities through a shared resource-bundle accessor and scopes
 * each key under an environment class name, which configuration can itself redirect. Each instance
 * resolves that name and its debug flags once, at construction. GetEnvironment and its typed
 * variants then prefix keys with the resolved name, while GetEnvironmentDirect uses keys as given.
 * ReloadEnvironment swaps the shared accessor for all instances, but flags already computed keep
 * their values.
 */
using System;
using jp.or.telredor.ebidfw.common.utility.crypto;
using jp.or.telredor.ebidcore.common.utility.environment;
using jp.or.telredor.ebidfw.common.utility.environment;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// EB/ID-FW暗号化ユーティリティの共通用の環境情報を扱うクラス
    /// </summary>
    public class EbEncryptionEnvironment
    {
        private static readonly string className = "EbEncryptionEnvironment";

        public static readonly string KeyNameEnvironmentClassName = "EnvironmentClassName";
        public static readonly string KeyNameDebug = "Debug";

        /// <summary>
        /// Static and shared by every instance; after ReloadEnvironment replaces it, later lookups
        /// from any instance go through the new accessor.
        /// </summary>
        private static EnvironmentDataAccess ebid = new EbResourceBundleDataAccess();

        internal bool isDebugOn = false;
        internal bool isDebugTrace = false;
        internal bool isDebugTrace2 = false;
        internal bool isDebugPrint = false;
        internal bool isDebugPrint2 = false;
        internal bool isDebugDetail = false;
        internal bool isDebugDetail2 = false;

        /// <summary>
        /// Starts as this class's own name; a non-null constructor argument overrides it, and
        /// InitEnvironment may redirect it again.
        /// </summary>
        internal string environmentClassName = className;
        internal string debug = "";

        internal EbEncryptionEnvironment(string argEnvironmentClassName)
        {
            if (argEnvironmentClassName != null)
            {
                this.environmentClassName = argEnvironmentClassName;
            }
            InitEnvironment();
        }

        public static EbEncryptionEnvironment GetInstance(string argEnvironmentClassName)
        {
            return new EbEncryptionEnvironment(argEnvironmentClassName);
        }

        internal void InitEnvironment()
        {
            // The name is looked up under itself, so GetInstance("EbEncryptionUtilsCRL") reads
            // "EbEncryptionUtilsCRL.EnvironmentClassName"; if that returns another name, Debug and
            // all later keys are read under that name instead.
            this.environmentClassName = ebid.GetEnvironment(environmentClassName + "." + KeyNameEnvironmentClassName
                                                       , environmentClassName);
            this.debug = GetEnvironment(KeyNameDebug, "off");

            // These are substring tests applied in order. "on" is tested after "off", so a value
            // containing both turns debugging on, and each sub-flag copies isDebugOn, which must
            // already be settled. Base words also match their "2" forms, so "on trace2" sets both
            // isDebugTrace and isDebugTrace2.
            if (debug.IndexOf("off") != -1) { isDebugOn = false; }

            if (debug.IndexOf("on") != -1) { isDebugOn = true; }

            if (debug.IndexOf("detail") != -1) { isDebugDetail = isDebugOn; }

            if (debug.IndexOf("detail2") != -1) { isDebugDetail2 = isDebugOn; }

            if (debug.IndexOf("print") != -1) { isDebugPrint = isDebugOn; }

            if (debug.IndexOf("print2") != -1) { isDebugPrint2 = isDebugOn; }

            if (debug.IndexOf("trace") != -1) { isDebugTrace = isDebugOn; }

            if (debug.IndexOf("trace2") != -1) { isDebugTrace2 = isDebugOn; }
        }

        internal static void ReloadEnvironment()
        {
            ebid = new EbResourceBundleDataAccess();
        }

        public static string GetEnvironmentClassNameKey(string argClassName)
        {
            return argClassName + "." + KeyNameEnvironmentClassName;
        }

        public string GetDebug()
        {
            return debug;
        }

        public bool IsDebugOn()
        {
            return isDebugOn;
        }

        public bool IsDebugTrace()
        {
            return isDebugTrace;
        }

        public bool IsDebugTrace2()
        {
            return isDebugTrace2;
        }

        public bool IsDebugPrint()
        {
            return isDebugPrint;
        }

        public bool IsDebugPrint2()
        {
            return isDebugPrint2;
        }

        public bool IsDebugDetail()
        {
            return isDebugDetail;
        }

        public bool IsDebugDetail2()
        {
            return isDebugDetail2;
        }

        public string GetEnvironmentDirect(string argKey, string argDefaultValue)
        {
            return ebid.GetEnvironment(argKey, argDefaultValue);
        }

        /// <summary>
        /// bool.Parse accepts only "true" or "false", ignoring case and surrounding white space;
        /// anything else throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        public static bool ToBoolean(string argValue)
        {
            return bool.Parse(argValue);
        }

        /// <summary>
        /// The key becomes "&lt;environmentClassName&gt;.&lt;argKey&gt;", for example
        /// "EbEncryptionUtilsCRL.Debug".
        /// </summary>
        public string GetEnvironment(string argKey, string argDefaultValue)
        {
            return ebid.GetEnvironment(environmentClassName + "." + argKey, argDefaultValue);
        }

        public bool GetEnvironmentBoolean(string argKey, bool argDefaultValue)
        {
            // The default travels as its string form ("True" or "False"), which bool.Parse reads
            // back; a configured value other than true/false throws FormatException.
            return bool.Parse(GetEnvironment(argKey, argDefaultValue.ToString()));
        }

        public int GetEnvironmentInt(string argKey, int argDefaultValue)
        {
            // Integers take the same round trip: a default of 5 becomes "5" and parses back, while
            // a non-numeric or out-of-range configured value throws.
            return int.Parse(GetEnvironment(argKey, argDefaultValue + ""));
        }
    }
}
