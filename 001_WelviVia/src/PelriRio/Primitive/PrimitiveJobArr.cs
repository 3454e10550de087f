/*
 * Keeps a process-wide, fixed pool of ten PrimitiveJob slots in static fields and finds jobs by
 * their ID. GetJob returns the job with a matching ID and refreshes its access time. Otherwise it
 * takes the first empty slot, or reuses the least recently accessed job, reinitialised under the
 * new ID. NewInstance allocates the same way under a generated ID. GetCurJob and SetCurJob track a
 * current slot index, which starts at 0.
 */
using System;
using PelriRio.Utils;

namespace PelriRio.Primitive
{
	public class PrimitiveJobArr
	{
		/// <summary>
		/// Bound used by every loop; it matches the array length.
		/// </summary>
		const int NUM_JOBS = 10;
		//***************************************************************************
		//
		//***************************************************************************
		private static readonly PrimitiveJob[] M_arrJob = new PrimitiveJob[10];
		static int MCurPrintJobIdx;
		//***************************************************************************
		//
		//***************************************************************************
		public static PrimitiveJob NewInstance()
		{
			// Takes the first empty slot or a job whose ID is null; otherwise it reuses the job
			// with the lowest jobLastAccess. The access time is not refreshed here, so the job
			// handed out stays first in line for reuse until GetJob touches it.
			long t_time = long.MaxValue;
			PrimitiveJob t_job = null;
			for (int i = 0; i < NUM_JOBS; i++)
			{
				PrimitiveJob t_pj = M_arrJob[i];
				if (t_pj == null)
				{
					M_arrJob[i] = t_pj = new PrimitiveJob();
					t_pj.JobInit();
					return t_pj;
				}
				else if (t_pj.JobID == null)
				{
					t_pj.JobID = BRAVATIXString.GenUID();
					t_pj.JobInit();
					return t_pj;
				}
				else if (t_pj.jobLastAccess < t_time)
				{
					t_time = t_pj.jobLastAccess;
					t_job = t_pj;
				}
			}
			t_job.JobID = BRAVATIXString.GenUID();
			t_job.JobInit();
			return t_job;
		}
		//***************************************************************************
		//
		//***************************************************************************
		public static PrimitiveJob GetJob(string jobid)
		{
			// A null or empty ID maps to the shared "default" job.
			if (BRAVATIXString.IsNullOrEmpty(jobid)) jobid = "default";
			long t_time = long.MaxValue;
			PrimitiveJob t_job = null;
			int t_null = -1;
			for (int i = 0; i < NUM_JOBS; i++)
			{
				PrimitiveJob t_pj = M_arrJob[i];
				// Remembers the first empty slot while tracking the least recently accessed
				// occupied one.
				if (t_pj == null) { if (t_null == -1) t_null = i; }
				else
				{
					if (t_pj.jobLastAccess < t_time)
					{
						t_time = t_pj.jobLastAccess;
						t_job = t_pj;
					}
					if (jobid.Equals(t_pj.JobID))
					{
						t_pj.jobLastAccess = DateTime.Now.Ticks;
						return t_pj;
					}
				}
			}
			// An empty slot is filled before any existing job is evicted.
			if (t_null >= 0)
			{
				PrimitiveJob t_pn;
				M_arrJob[t_null] = t_pn = new PrimitiveJob();
				t_pn.JobID = jobid;
				t_pn.JobInit();
				return t_pn;
			}
			t_job.JobID = jobid;
			t_job.JobInit();
			return t_job;
		}
		//***************************************************************************
		//
		//***************************************************************************
		public static PrimitiveJob GetCurJob()
		{
			// Index 0 unless SetCurJob chose another slot. An empty slot gets a new job with a
			// generated ID.
			PrimitiveJob t_pj = M_arrJob[MCurPrintJobIdx];
			if (t_pj == null)
			{
				M_arrJob[MCurPrintJobIdx] = t_pj = new PrimitiveJob();
				t_pj.JobInit();
			}
			return t_pj;
		}

		public static void SetCurJob(string jobid)
		{
			// An ID that is not found leaves the current index unchanged.
			for (int i = 0; i < NUM_JOBS; i++)
			{
				PrimitiveJob t_pj = M_arrJob[i];
				if (t_pj != null && jobid.Equals(t_pj.JobID))
				{
					MCurPrintJobIdx = i;
					return;
				}
			}
		}
	}
}
