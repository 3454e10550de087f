using System;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace PelriRio.net
{
    //网络工具
    public class BRAVATIXNetUtils
    {
        private const int INTERNET_CONNECTION_MODEM = 1;
        private const int INTERNET_CONNECTION_LAN = 2;
        private const int INTERNET_CONNECTION_PROXY = 4;
        private const int INTERNET_CONNECTION_MODEM_BUSY = 8;

        [DllImport("winInet.dll ", EntryPoint = "InternetGetConnectedState")]
        private extern static Boolean InternetGetConnectedState(ref int dwFlag, int dwReserved);

        //网络状态
        public static Boolean InternetConnected;

        //获取联网状态
        public static Boolean IsNetConnected(out string netstatus)
        {
            int dwFlag = 0;
            netstatus = "";
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // winInet.dll 只在 Windows 上有: 其他系统看网卡状态
                if (NetworkInterface.GetIsNetworkAvailable()) return true;
                netstatus += "未联网！";
                return false;
            }
            if (!InternetGetConnectedState(ref dwFlag, 0))
            {
                netstatus += "未联网！";
                return false;
            }
            if ((dwFlag & INTERNET_CONNECTION_MODEM) != 0)  //0x1
            {
                netstatus += " 采用调治解调器上网 \n";
            }
            if ((dwFlag & INTERNET_CONNECTION_LAN) != 0)   //0x2
            {
                netstatus += " 采用网卡上网  \n";
            }
            if ((dwFlag & INTERNET_CONNECTION_PROXY) != 0)  //0x4   
            {
                netstatus += " 采用代理上网  \n";
            }
            if ((dwFlag & INTERNET_CONNECTION_MODEM_BUSY) != 0)  //0x8    
            {
                netstatus += " MODEM被其他非INTERNET连接占用  \n";
            }
            return true;
        }

        //获取联网状态
        public static async Task<bool> IsInternetConnectedAsync()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    (await httpClient.GetAsync("http://www.baidu.com")).Dispose();
                    InternetConnected = true;
                    return true;
                }
                catch
                {
                    InternetConnected = false;
                    return false;
                }
            }
        }
    }
}
