/*
 * Keeps a fixed pool of ten PrintJob objects in static state shared by the whole process and hands
 * them out by id. NewInstance and GetJob fill an empty slot first; otherwise they reinitialize the
 * job with the smallest jobLastAccess. SetCurJob and GetCurJob track one slot index as the current
 * job. A reused job is reset through JobInit, so any caller still holding it then sees a job with
 * a new id.
 */
using PelriRio.Utils;

namespace WelviVia.Job
{
    public class PrintJobArr
    {
        /// <summary>
        /// Sized by NUM_JOBS even though that is declared below, because a const has its value
        /// before any static field initializer runs.
        /// </summary>
        private static readonly PrintJob[] M_arrJob = new PrintJob[NUM_JOBS];

        private const int NUM_JOBS = 10;

        /// <summary>
        /// Starts at slot 0 and moves only through SetCurJob.
        /// </summary>
        private static int MCurPrintJobIdx = 0;

        /// <summary>
        /// 获取新的作业对象
        /// </summary>
        /// <returns></returns>
        public static PrintJob NewInstance()
        {
            long min_jobtime = long.MaxValue;
            PrintJob retjob = null;
            for (int i = 0; i < NUM_JOBS; i++)
            {
                PrintJob job = M_arrJob[i];
                if (null == job)
                {
                    M_arrJob[i] = job = new PrintJob();
                    job.JobInit();
                    return job;
                }

                if (null == job.JobID)
                {
                    job.JobID = BRAVATIXString.GenUID();
                    job.JobInit();
                    return job;
                }

                // Strict less-than keeps the lowest index on ties: with ticks 500, 300 and 300,
                // the job at index 1 is chosen.
                if (job.jobLastAccess < min_jobtime)
                {
                    min_jobtime = job.jobLastAccess;
                    retjob = job;
                }
            }

            // Reached only when all ten slots hold a job that has an id.
            retjob.JobID = BRAVATIXString.GenUID();
            retjob.JobInit();
            return retjob;
        }

        /// <summary>
        /// 获取已有作业对象
        /// </summary>
        /// <returns></returns>
        public static PrintJob GetJob(string jobid)
        {
            // Every empty id maps to the single job named default.
            if (BRAVATIXString.IsNullOrEmpty(jobid))
            {
                jobid = "default";
            }

            long min_jobtime = long.MaxValue;
            PrintJob retjob = null;
            int nullIdx = -1;
            for (int i = 0; i < NUM_JOBS; i++)
            {
                PrintJob job = M_arrJob[i];
                if (null == job)
                {
                    if (nullIdx == -1)
                    {
                        nullIdx = i;
                    }
                    continue;
                }

                if(job.jobLastAccess<min_jobtime)
                {
                    min_jobtime = job.jobLastAccess;
                    retjob = job;
                }

                // The oldest-access check runs before this, so retjob may already point at this
                // job; on a match, only its access time is refreshed.
                if (jobid.Equals(job.JobID))
                {
                    job.jobLastAccess = System.DateTime.Now.Ticks;
                    return job;
                }
            }

            if(nullIdx>=0)
            {
                PrintJob job;
                M_arrJob[nullIdx] = job = new PrintJob();
                job.JobID = jobid;
                job.JobInit();
                return job;
            }

            // With no match and no free slot, the oldest job is reset and takes over the requested
            // id.
            retjob.JobID = jobid;
            retjob.JobInit();
            return retjob;
        }

        /// <summary>
        /// 获取当前作业
        /// </summary>
        /// <returns></returns>
        public static PrintJob GetCurJob()
        {
            PrintJob job = M_arrJob[MCurPrintJobIdx];
            if (null == job)
            {
                M_arrJob[MCurPrintJobIdx] = job = new PrintJob();
                job.JobInit();
            }
            return job;
        }

        public static void SetCurJob(string jobid)
        {
            for (int i = 0; i < NUM_JOBS; i++)
            {
                PrintJob job = M_arrJob[i];
                // If no job has this id, the current index stays unchanged.
                if ((null!= job) && (jobid.Equals(job.JobID)))
                {
                    MCurPrintJobIdx = i;
                    return;
                }
            }
        }
    }
}
