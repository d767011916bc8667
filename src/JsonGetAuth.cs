/*
 * Plain data holder whose property names match JSON keys, so Newtonsoft.Json can fill it; times
 * stay strings.
 */
using Newtonsoft.Json;

namespace 相机DAT视频文件数据恢复
{
    public class JsonGetAuth
    {
        public string creat_time { get; set; }

        public string end_time { get; set; }

        public int use_num { get; set; }

        public int remain_num { get; set; }

        public string order_man { get; set; }

    }
}
