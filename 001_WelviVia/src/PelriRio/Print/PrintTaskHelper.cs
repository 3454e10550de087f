using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Printing;
using PelriRio.Utils;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印队列中的一个作业
    /// </summary>
    public class PrintTask
    {
        public int JobId { get; set; }
        public string JobName { get; set; }
        public string JobStatus { get; set; }
        public int NumberOfPages { get; set; }

        //作业号在第三段：状态:页数:作业号:作业名
        public override string ToString()
        {
            return JobStatus + ":" + NumberOfPages + ":" + JobId + ":" + JobName;
        }
    }

    public class PrintTaskHelper
    {
        /// <summary>
        /// 驱动打印机队列中的作业
        /// </summary>
        public static IEnumerable<PrintTask> GetPrinterJobs(string printerName)
        {
            List<PrintTask> list = new List<PrintTask>();
            try
            {
                PrintQueue pq = new LocalPrintServer().GetPrintQueue(printerName);
                foreach (PrintSystemJobInfo job in pq.GetPrintJobInfoCollection())
                {
                    list.Add(new PrintTask { JobId = job.JobIdentifier, JobName = job.Name, JobStatus = job.JobStatus.ToString(), NumberOfPages = job.NumberOfPages });
                }
            }
            catch (Exception ex)
            {
                Clog.W("GetPrinterJobs:" + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// 打印机队列删除某一个作业
        /// </summary>
        /// <param name="printJobID"></param>
        /// <returns></returns>
        public static bool CancelPrintJob(int printJobID)
        {
            bool jobFound = false;
            try
            {
                ManagementObjectSearcher printJobs = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob");
                foreach (ManagementObject printJob in printJobs.Get().Cast<ManagementObject>())
                {
                    string jobName = printJob.Properties["Name"].Value.ToString();
                    // The Name property of Win32_PrintJob has the form "printer, id", so the part
                    // after the comma is the job id. A printer name that contains a comma moves
                    // the index.
                    if (Convert.ToInt32(jobName.Split(Convert.ToChar(","))[1]) == printJobID)
                    {
                        printJob.Delete();
                        jobFound = true;
                        break;
                    }
                }
                return jobFound;
            }
            catch (Exception ex)
            {
                Clog.W("Cancel$Job:", ex.Message);
                return false;
            }
        }
    }
}
