namespace jp.or.telredor.ebidfw.common.utility.environment {

	/// <summary>
	/// [部 品 名]  環境データアクセス用定数クラス
	/// 
	///  [概  要]  環境データアクセス用の定数クラス
	///	            
	/// </summary>
	public class EnvironmentDataAccessConst {
		/// <summary> ComponentNameの環境エントリ名</summary>
		public static readonly string EnvEntryComponentName = "jp.co.caltetix.ome.component.ComponentName";		
		/// <summary> EnvironmentUpdateCycleの環境エントリ名</summary>
		public static readonly string EnvEntryEnvironmentUpdateCycle = "jp.co.caltetix.ome.component.EnvironmentUpdateCycle";
		/// <summary> EnvironmentJNDINameの環境エントリ名</summary>
		public static readonly string EnvEntryEnvironmentJNDIName = "jp.co.caltetix.ome.component.EnvironmentJNDIName";
		/// <summary> EnvironmentInitialContextFactoryの環境エントリ名</summary>
		public static readonly string EnvEntryContextParamInitialContextFactory = "jp.co.caltetix.ome.component.EnvironmentInitialContextFactory";
		/// <summary> EnvironmentProviderURLの環境エントリ名</summary>
		public static readonly string EnvEntryContextParamProviderURL = "jp.co.caltetix.ome.component.EnvironmentProviderURL";
		/// <summary> EnvironmentPrincipalの環境エントリ名</summary>
		public static readonly string EnvEntryContextParamSecurityPrincipal = "jp.co.caltetix.ome.component.EnvironmentPrincipal";
		/// <summary> EnvironmentCredentialsの環境エントリ名</summary>
		public static readonly string EnvEntryContextParamSecurityCredentials = "jp.co.caltetix.ome.component.EnvironmentCredentials";
	}
}
