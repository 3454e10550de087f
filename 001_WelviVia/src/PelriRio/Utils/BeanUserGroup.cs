namespace PelriRio.Utils
{
    /// <summary>
    /// 用户所属群组(友商)，云端 /user/grouplistbyuser 的一项
    /// </summary>
    public class BeanUserGroup
    {
        public string gid { get; set; }
        public string gname { get; set; }
        public string gowner { get; set; }
        public int Status { get; set; }

        public override string ToString()
        {
            return gname;
        }
    }
}
