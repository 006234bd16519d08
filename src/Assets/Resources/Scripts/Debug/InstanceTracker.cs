using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Assertions;
using Tilde;

namespace BC
{
	// the central report system:
	// it tracks instances of registered objects so their counts can be reported
	public class InstanceTracker : Singleton<InstanceTracker>
	{
		/// <summary>
		/// Weak references per concrete runtime type, so being tracked never keeps an object alive;
		/// dead entries stay until Purge.
		/// </summary>
		Dictionary<Type, List<WeakReference>> m_tracking;

		public InstanceTracker()
		{
			m_tracking = new Dictionary<Type, List<WeakReference>>();
		}

		List<WeakReference> GetList(Type type)
		{
			if(!m_tracking.ContainsKey(type))
				m_tracking.Add(type, new List<WeakReference>());
			return m_tracking[type];
		}

		// tracks an object
		public void Register(object o)
		{
			WeakReference w = new WeakReference(o);
			// Keyed by the runtime type, not the declared one. Registering the same object twice
			// counts it twice.
			GetList(o.GetType()).Add(w);
		}

		// remove all references to objects that are dead, so they don't clutter up debug reports
		void Purge()
		{
			foreach(List<WeakReference> w in m_tracking.Values)
			{
				int i=0;
				// Only advance when the entry is kept: RemoveAt shifts the next entry into slot i.
				while( i < w.Count )
				{
					if(!w[i].IsAlive)
						w.RemoveAt(i);
					else
						++i;
				}
			}
		}

		// makes a report.
		// makes a file with a simple report about instance counts
		public void Report()
		{
			// Purge first so counts only cover objects still alive.
			Purge();

			// write report
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.AppendLine(String.Join("\t", new String[]{"class","count"}));
			// Types whose instances have all died keep their empty list and are listed with count
			// 0.
			foreach(Type instanceType in m_tracking.Keys)
			{
				s.AppendLine(String.Join("\t", new String[]{instanceType.Name, m_tracking[instanceType].Count.ToString()}));
			}
			
			string filename = SimpleResourceProfiler.FindUniqueReportFilename("InstanceReport");
			System.IO.File.WriteAllText(filename, s.ToString());
			UnityEngine.Debug.LogFormat("Wrote report to {0}", filename);
		}

		// makes a report
		// makes a file with a columnized dump of every object's class and ToString
		public void DetailReport()
		{
			Purge();

			// write report
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			s.AppendLine(String.Join("\t", new String[]{"class","ToString"}));
			foreach(Type instanceType in m_tracking.Keys)
			{
				foreach(WeakReference r in m_tracking[instanceType])
				{
					s.AppendLine(String.Join("\t", new String[]{instanceType.Name, r.Target.ToString()}));
				}
			}
			
			string filename = SimpleResourceProfiler.FindUniqueReportFilename("InstanceDetailReport");
			System.IO.File.WriteAllText(filename, s.ToString());
			UnityEngine.Debug.LogFormat("Wrote report to {0}", filename);
		}

		[Tilde.ConsoleCommand("instance_report", "Creates a report with information about some object instances.")]
		public static void Command_InstanceReport(string[] vals)
		{
			Singleton<InstanceTracker>.Instance.Report();
		}

		[Tilde.ConsoleCommand("instance_detail_report", "Creates a report with information about some object instances.")]
		public static void Command_InstanceDetailReport(string[] vals)
		{
			Singleton<InstanceTracker>.Instance.DetailReport();
		}
	}
}
