/*
 * Writes tab-separated memory reports about loaded Unity objects and ResourceSystem references to
 * numbered text files under Application.persistentDataPath. Each report builds a header row, then
 * one row per object with Profiler.GetRuntimeMemorySize converted to megabytes. It then takes a
 * free name from FindUniqueReportFilename, writes the file and logs the path. Completed resource
 * loads pile up in a static list through RegisterResourceLoadComplete, and ReportResourceLoadTimes
 * writes them out and empties the list. The singleton instance itself only builds a log header and
 * gathers a first sample when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine.Profiling;

namespace BC
{
	public class SimpleResourceProfiler : Singleton< SimpleResourceProfiler >
	{
		private StringBuilder m_log;

		public SimpleResourceProfiler()
		{
			status = string.Empty;
			m_log = new StringBuilder();
			// The color and bold tags are rich-text markup, meant for a view that renders it.
			m_log.Append( "<color=yellow><b>*** RESOURCE LOAD LOG ***</b></color>\n\n" );
			// Columns are right-aligned: 26 characters for the action name and 10 for each figure.
			m_log.AppendFormat( "{0,26} {1,10} {2,10} {3,10} {4,10} {5,10} {6,10} {7,10} {8,10} {9,10}\n",
								"action",
								"meshCount",
								"meshMBytes",
								"texCount",
								"texMBytes",
								"animCount",
								"animMBytes",
								"matCount",
								"matMBytes",
								"gameObjects" );

			sample1      = new SimpleResourceProfilerSample();
			sample2      = new SimpleResourceProfilerSample();
			sampleDelta = new SimpleResourceProfilerSample();

			sample1.Gather();
		}

		private SimpleResourceProfilerSample sample1
		{
			get;
			set;
		}

		private SimpleResourceProfilerSample sample2
		{
			get;
			set;
		}

		private SimpleResourceProfilerSample sampleDelta
		{
			get;
			set;
		}

		private string status
		{
			get;
			set;
		}

		public void SetStatus( string newStatus )
		{
		}

		// editor debugging
		public string PeekLog()
		{
			// Holds only the header built in the constructor, since nothing else appends to m_log.
			return m_log.ToString();
		}

		[Tilde.ConsoleCommand( "texture_report", "Creates a report with information about all loaded textures." )]
		public static void Command_TextureReport( string[] vals )
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "name", "format", "texMBytes", "width", "height" } ) );

			// FindObjectsOfTypeAll also returns loaded assets and hidden objects, not only objects
			// in scenes.
			UnityEngine.Object[] textures = UnityEngine.Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Texture ) );
			foreach ( UnityEngine.Texture t in textures )
			{
				long size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySize( t );
				// Only Texture2D exposes a format here; other texture types get an empty format
				// column.
				UnityEngine.Texture2D tex = t as UnityEngine.Texture2D;

				output.AppendLine( string.Join( "\t", new string[] { t.name,
					tex != null ? tex.format.ToString() : string.Empty,
					SimpleResourceProfiler.ToMB( size ),
					t.width.ToString(),
					t.height.ToString() } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( "TextureReport" );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );
		}

		[Tilde.ConsoleCommand( "material_report", "Creates a report with information about all loaded materials." )]
		public static void Command_MaterialReport( string[] vals )
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "name", "MB" } ) );

			UnityEngine.Object[] materials = UnityEngine.Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Material ) );
			foreach ( UnityEngine.Material m in materials )
			{
				long size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySize( m );
				output.AppendLine( string.Join( "\t", new string[] { m.name,
					ToMB( size ) } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( "MaterialReport" );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );
		}

		[Tilde.ConsoleCommand( "scriptable_report", "Creates a report with information about all loaded ScriptableObjects." )]
		public static void Command_ScriptableReport( string[] vals )
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "name", "type", "MB" } ) );

			UnityEngine.Object[] scriptableObjects = UnityEngine.Resources.FindObjectsOfTypeAll( typeof( UnityEngine.ScriptableObject ) );
			foreach ( UnityEngine.ScriptableObject so in scriptableObjects )
			{
				long size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySize( so );
				output.AppendLine( string.Join( "\t", new string[] { so.name,
					so.GetType().Name,
					ToMB( size ) } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( "ScriptableObjectReport" );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );
		}

		[Tilde.ConsoleCommand( "object_report", "Creates a report with information about all loaded Objects." )]
		public static void Command_ObjectReport( string[] vals )
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "name", "type", "MB" } ) );

			// The base Object type matches every loaded object, so this report can be far longer
			// than the typed ones.
			UnityEngine.Object[] objects = UnityEngine.Resources.FindObjectsOfTypeAll( typeof( UnityEngine.Object ) );
			foreach ( UnityEngine.Object o in objects )
			{
				long size = UnityEngine.Profiling.Profiler.GetRuntimeMemorySize( o );
				output.AppendLine( string.Join( "\t", new string[] { o.name,
					o.GetType().Name,
					ToMB( size ) } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( "ObjectReport" );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );
		}

		public static void ReportPendingResourceLoads()
		{
			RunResourceReport( true, "PendingResourceLoads" );
		}

		/// <summary>
		/// Created on the first registration and emptied after each ReportResourceLoadTimes, so a
		/// report covers only the loads finished since the previous one.
		/// </summary>
		private static List< ResourceRefBase > completedLoads;

		public static void RegisterResourceLoadComplete( ResourceRefBase rref )
		{
			if ( completedLoads == null )
			{
				completedLoads = new List< ResourceRefBase >();
			}

			completedLoads.Add( rref );
		}

		public static void ReportResourceLoadTimes()
		{
			if ( completedLoads == null )
			{
				// Nothing was ever registered, so no file is written.
				return;
			}

			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "path", "type", "startTime", "endTime", "elapsedTime", "startFrame",
				"elapsedFrames" } ) );
			foreach ( ResourceRefBase rref in completedLoads )
			{
				// Loads with a non-positive start or end time get no row, but they are still
				// cleared below.
				if ( rref.startLoadTime <= 0.0 || rref.endLoadTime <= 0.0 )
				{
					continue;
				}

				double elapsedTime = rref.endLoadTime - rref.startLoadTime;
				// Example: a start of 2.500 and an end of 3.125 give an elapsed time of 0.625;
				// frames 100 to 112 give 12.
				int framesElapsed = rref.endFrame - rref.startFrame;
				output.AppendLine( string.Join( "\t", new string[] { rref.debugName,
					rref.type.ToString(),
					rref.startLoadTime.ToString( "0.000" ),
					rref.endLoadTime.ToString( "0.000" ),
					elapsedTime.ToString( "0.000" ),
					rref.startFrame.ToString(),
					framesElapsed.ToString() } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( "ResourceLoadTimes" );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );

			// Reached only after the write succeeds; if File.WriteAllText throws, the list is kept
			// and keeps growing.
			completedLoads.Clear();
		}

		private static void RunResourceReport( bool pendingLoadsOnly, string filenamePrefix )
		{
			StringBuilder output = new StringBuilder();
			output.AppendLine( string.Join( "\t", new string[] { "path", "type", "refCount" } ) );

			// pendingLoadsOnly lists loads that are still pending instead of everything loaded.
			IEnumerable<ResourceRefBase> resourceRefs = ( pendingLoadsOnly ) ?
				Singleton<ResourceSystem>.Instance.GetPendingLoadResourceRefsForReport() :
				Singleton<ResourceSystem>.Instance.GetAllLoadedResourceRefsForReport();
			foreach ( ResourceRefBase rref in resourceRefs )
			{
				output.AppendLine( string.Join( "\t", new string[] { rref.debugName, rref.type.ToString(), rref.refCount.ToString() } ) );
			}

			string filePath = SimpleResourceProfiler.FindUniqueReportFilename( filenamePrefix );
			File.WriteAllText( filePath, output.ToString() );
			UnityEngine.Debug.LogFormat( "Wrote report to {0}", filePath );
		}

		[Tilde.ConsoleCommand( "resource_report", "What the ResourceSystem has loaded." )]
		public static void Command_ResourceReport( string[] vals )
		{
			RunResourceReport( false, "ResourceReport" );
		}

		public static string FindUniqueReportFilename( string prefix )
		{
			int count = 1;
			string filePath = string.Empty;
			// Caps the search at 999 tries: if prefix0001 through prefix0999 all exist, the last
			// candidate, prefix0999, is returned and the caller overwrites it.
			int safetyCount = 999;
			while ( safetyCount-- > 0 )
			{
				// Counts are zero-padded to four digits: the prefix TextureReport with count 3
				// gives TextureReport0003.txt.
				filePath = string.Format( "{0}/{1}{2:D4}.txt", UnityEngine.Application.persistentDataPath, prefix, count );
				if ( File.Exists( filePath ) )
				{
					++count;
				}
				else
				{
					break;
				}
			}

			return filePath;
		}

		private static string ToMB( long bytes )
		{
			// Example: 3,145,728 bytes / 1,048,576 = 3.00.
			return string.Format( "{0:0.00}", ( bytes / ( 1024f * 1024f ) ) );
		}
	}
}
