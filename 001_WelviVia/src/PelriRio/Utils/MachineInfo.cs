using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace PelriRio.Utils
{
    /// <summary>
    /// This computer as the server knows it: the id is the MAC address of the first running
    /// network card (the machine name when there is none).
    /// </summary>
    public class MachineInfo
    {
        private static MachineInfo m_instance;
        private string m_mac;

        public static MachineInfo GetInstance()
        {
            if (m_instance == null) m_instance = new MachineInfo();
            return m_instance;
        }

        private MachineInfo()
        {
            try
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault(a => !string.IsNullOrEmpty(a));
                m_mac = nic;
            }
            catch (Exception e)
            {
                Clog.V("MachineInfo:" + e.Message);
            }
            if (string.IsNullOrEmpty(m_mac))
                m_mac = Environment.MachineName;
        }

        public string GetMachineID()
        {
            return m_mac;
        }

        public string GetMachinePos()
        {
            return Environment.MachineName;
        }

        public override string ToString()
        {
            return m_mac;
        }
    }
}
