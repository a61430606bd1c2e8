using System.Collections.Generic;
using System.Data;
using TaskManager.DAL;

namespace PI.TranslationLayer
{
    /// <summary>
    /// Reads the texts stored for a client, vertical and language. A key with no stored text gives
    /// the default value.
    /// </summary>
    public static class Translation
    {
        /// <summary>
        /// Reads the texts stored for client, vertical and language 0.
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            return GetString(0, 0, 0, key, defaultValue);
        }

        public static string GetString(int clientId, long verticalId, int languageId, string key, string defaultValue)
        {
            Dictionary<string, object> inputparam = new Dictionary<string, object>();
            inputparam.Add("@ClientId", clientId);
            inputparam.Add("@VerticalId", verticalId);
            inputparam.Add("@LanguageId", languageId);
            inputparam.Add("@ResourceKey", key);
            TMData oTMData = new TMData();
            foreach (DataRow dr in oTMData.ExecuteQueryCommand("select ResourceValue from PI_Translation where ClientId = @ClientId and VerticalId = @VerticalId and LanguageId = @LanguageId and ResourceKey = @ResourceKey", inputparam).Tables[0].Rows)
            {
                return dr["ResourceValue"].ToString();
            }
            return defaultValue;
        }
    }
}
