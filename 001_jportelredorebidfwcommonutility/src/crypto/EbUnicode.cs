namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// 名称   EbUnicode
    /// 機能　 文字コード変換等のユーティリティーメソッド集.<br />
    /// </summary>
    public class EbUnicode
    {

        /// <summary>
        /// 機能　与えられた文字列strSourceを返す.<br />
        ///        .
        /// </summary>
        /// <param name="argSource"> argSource   入力文字列.</param>
        /// <returns>入力された文字列</returns>
        public string Convert(string argSource)
        {
            return argSource;
        }

        /// <summary>
        /// 機能　与えられた文字列argSource中のargCSharp文字をargTargetに変換する.<br />
        /// </summary>
        /// <param name="argSource"> argSource   入力文字列.</param>
        /// <param name="argCSharp">argSource   変換文字列配列(文字).</param>
        /// <param name="argTarget">argSource   変換先文字列配列(文字).</param>
        /// <returns>変換された文字列</returns>
        public string Convert(string argSource, char[] argCSharp, char[] argTarget)
        {
            // A null source returns an empty string, not null. Null arrays are not guarded.
            if (argSource == null)
            {
                return "";
            }

            char[] sTmp = argSource.ToCharArray();
            for (int i = 0; i < sTmp.Length; i++)
            {
                for (int j = 0; j < argCSharp.Length; j++)
                {
                    if (sTmp[i] == argCSharp[j])
                    {
                        // The first matching entry replaces the char, and later entries do not see
                        // the replaced char: with pairs a→b and b→c, "a" becomes "b".
                        // argTarget must be at least as long as argCSharp.
                        sTmp[i] = argTarget[j];
                        break;
                    }
                }
            }

            return new string(sTmp);
        }
    }
}
