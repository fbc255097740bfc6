/*
 * An extension that reports whether a parameter key resolves in an AdvParamManager, counting both
 * null results and lookup exceptions as false.
 */
using Utage;

namespace UserScripts
{
    /// <summary>
    /// AdvParamManager の拡張
    /// </summary>
    public static class AdvParamManagerExtensions
    {
        /// <summary>
        /// パラメータ（Table[row].Col 形式も可）が存在するか
        /// </summary>
        public static bool ExistParameter(this AdvParamManager param, string key)
        {
            if (param == null || string.IsNullOrEmpty(key))
            {
                return false;
            }

            // Any exception thrown by GetParameter is treated as the key being absent.
            try
            {
                // 見つからない場合は例外または null になる
                return param.GetParameter(key) != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
