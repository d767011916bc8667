/*
 * Holds four string properties with snake_case names that mirror a JSON object's keys.
 */
namespace 相机DAT视频文件数据恢复
{

    internal class JsonGetAct
    {
        public string app_id { get; set; }

        public string is_stop { get; set; }

        public string is_update { get; set; }

        public string link_info { get; set; }    
    }
}
