/*
 * Reports whether a string parses as any JSON token, turning a JsonException from JToken.Parse
 * into false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace 相机DAT视频文件数据恢复
{
    internal static class JsonSplit
    {
        public static bool IsJson(string json)
        {
            try
            {
                JToken.Parse(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }
    }
}
