using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Linq;
using BC;

/// <summary>
/// Parent class for any record that needs to populate its properties using CSV files.
/// </summary>
public abstract class BaseRecord<T> : BaseRecordType where T : BaseRecord<T>
{
    /// <summary>
    /// Statics in this generic class exist once per record type T, so each type has its own asset,
    /// cache and tag index.
    /// </summary>
    private static ResourceRef<TextAsset> resourceRef;

	private static bool SHOW_DEBUGGING_MESSAGES = false;
	/// <summary>
	/// A set of cached objects that have already been loaded.
	/// </summary>
	protected static Dictionary<string, Dictionary<object, T>> m_cache;
	private static List<T> m_allCached;
	private static List<string> m_allTags;
	private static bool m_doneLoading = false;

	private static Dictionary<string, List<T>> m_recordsWithTag = new Dictionary<string, List<T>>();

	public static bool isLoaded
	{
		get { return m_doneLoading; }
	}

	public string getId
	{
		get {  return id; }
	}

	public string id;
	public List<string> tags = new List<string>();

	private string m_autocreatedBy = string.Empty;

	protected BaseRecord(){}

	/// <summary>
	/// Called once all records of this type have been loaded.
	/// </summary>
	public virtual void OnCreationComplete()
	{

	}

	public LocString CreateLocString(string fieldName)
    {
        // Key is runtime type, id and field. For example, a BeastPerkRecord with id wolf and field
        // name gives "BeastPerkRecord/wolf/name".
        var localKey = $"{GetType().Name}/{id}/{fieldName}";
        return new LocString(localKey);
	}

    /// <summary>
    /// Resets all load state and leaves an empty id cache, so Find and Count keep working before
    /// the next load.
    /// </summary>
    public static void ClearCache()
    {
        m_cache = null;
        m_allCached = null;
        m_recordsWithTag.Clear();
        m_doneLoading = false;
        CreateCache();
    }

	public static void RequestLoad()
	{
        // Resource path is the type name plus "s". For example, BeastPerkRecord reads
        // "records|BeastPerkRecords".
        string path = "records|" + typeof(T).Name + "s";

        resourceRef = ResourceSystem.Instance.Load<TextAsset>(path);
        resourceRef.AddRef();
	}
	/// <summary>
	/// Initial loading method for persistence. Takes the set of columns defined in the "id" and "tags"
	/// fields, as well as any additional columns defined in the properties of the child record class and populates them from the CSV backing store.
	/// </summary>
	/// <param name="loadType">Which columns are loaded.</param>
	public static void LoadFromData(ELoadRecordFlag loadType = ELoadRecordFlag.IdsAndTags)
	{
		// Drops the All snapshot so it is rebuilt from the cache after this load.
		m_allCached = null;
		
		CreateCache();

		CSVReader reader = null;
		string sourceTable = string.Empty;
		bool useBuiltInRecords = true;

		if (useBuiltInRecords)
		{
            // If RequestLoad was never called, it requests the asset here and completes the
            // request before reading it.
            if (resourceRef == null)
            {
                if (SHOW_DEBUGGING_MESSAGES)
                {
                    Debug.LogError("Trying to load a resource that wasn't requested... This shouldn't have happened!");
                    Debug.Log(new System.Diagnostics.StackTrace());
                }
                RequestLoad();
                resourceRef.CompleteRequest();
            }
            sourceTable = resourceRef.debugName;
            reader = new CSVReader(resourceRef.asset, ',');
		}

        if (SHOW_DEBUGGING_MESSAGES)
            Debug.Log("Preparing to load " + (reader.GetRowCount() - 1) + " records from " + sourceTable);

		// Row 0 is the header. Records are keyed by cell 0 of each row, which is why id must come
		// first.
		List<string> header = reader.GetRow(0);
		
		if (header[0] != "id")
		{
			throw new Exception("id has to be the first column");
		}
		
		List<string> cs;
		List<int> columnsToIgnore = new List<int>();
		// Builds the list of column indices to skip. IdsOnly keeps only id and tags.
		// IdsAndTagsAndDebugColor also keeps debugColor. Other modes keep every column, except
		// those commented out with "//" and those with no public field of the same name.
		for (int i = 0; i < header.Count; i++)
		{
			string columnHeader = header[i].Trim();

			// CHECK FOR RECORD LOAD TYPE
			if (loadType == ELoadRecordFlag.IdsOnly)
			{
				// SKIP IF COLUMN IS NOT 'id' OR 'tags'
				if (columnHeader != "id" && columnHeader != "tags")
				{
					columnsToIgnore.Add(i);
					continue;
				}
			}
            else if (loadType == ELoadRecordFlag.IdsAndTagsAndDebugColor)
            {
                if (columnHeader != "id" && columnHeader != "tags" && columnHeader != "debugColor")
                {
                    columnsToIgnore.Add(i);
                    continue;
                }
            }

			
			// CHECK IF COLUMN HAS BEEN COMMENTED OUT
			if (columnHeader.StartsWith("//"))
			{
				if (SHOW_DEBUGGING_MESSAGES)
					Debug.Log("Ignoring commented column " + i + " named " + columnHeader + " in import.");
				
				columnsToIgnore.Add(i);
			}
			
			// CHECK IF COLUMN HAS ASSOCIATED FIELD
			else if (CheckForField(columnHeader))
			{
				if (SHOW_DEBUGGING_MESSAGES)
					Debug.Log("Including column " + i + " named " + columnHeader + " in import.");
			}

			// COLUMN WAS INVALID, SO IGNORE
			else
			{
				columnsToIgnore.Add(i);
                if (SHOW_DEBUGGING_MESSAGES)
                    Debug.Log("Error parsing column " + i + ", named " + columnHeader + "; column will be ignored.");
			}
		}

		T record;
		for (int i = 1; i < reader.GetRowCount(); i++)
		{
			string objectID = reader.GetCell(i, 0);

			// SKIP BLANK ROWS
			if (objectID.Blank())
				continue;

			// SKIP ROWS THAT ARE COMMENTED OUT
			if (objectID.StartsWith("//"))
				continue;

			// CHECK FOR DATA THAT HAS BEEN AUTOCREATED BY BUGGY REFERENCES
			if (m_cache[ (string)"id" ].ContainsKey(objectID))
			{
				record = m_cache[ (string)"id" ][objectID];

				if (record.m_autocreatedBy.Blank())
                    FatalError.Halt("Record: " + sourceTable + " contains duplicate id: " + objectID + ". Each entry must have a unique ID.");
				else
				{
					if (SHOW_DEBUGGING_MESSAGES)
						Debug.LogFormat("Getting object with id '{0}' from cache", objectID);
					
					// Clearing this marks the placeholder as backed by a real row.
					record.m_autocreatedBy = string.Empty;
				}
			}
			else
			{
				// GO AHEAD AND DO THE PARSE
				if (SHOW_DEBUGGING_MESSAGES)
					Debug.LogFormat("Creating object with id '{0}'", objectID);
				
				record = Activator.CreateInstance<T>();
			}
			
			cs = reader.GetRow(i);
			
			// A short row leaves its trailing fields at their defaults. Cells beyond the header
			// are ignored.
			for (int j = 0; j < header.Count && j < cs.Count; j++)
			{
				// apply the ignore list
				if (columnsToIgnore.Contains(j))
					continue;
				
				record.PopulateField(objectID, header[j].Trim(), header[j].Trim(), cs[j]);
			}
			
			m_cache[ (string)"id" ][objectID] = record;
		}
		
		// Creation callbacks and the placeholder check run only for a full load. They run after
		// every row is parsed, so callbacks can rely on all records of this type existing.
		if (loadType == ELoadRecordFlag.All)
		{
			MethodInfo creationCallback = typeof(T).GetMethod("OnCreationComplete");
			
			// CALL PUBLIC METHOD THROUGH REFLECTION AFTER ALL LOADING IS DONE.
			// ALLOWS FOR RESOLVING CYCLIC REFERENCES AND DOING TRANSLATION OF FIELD TEXT
			foreach (T source in All)
			{
				creationCallback.Invoke(source, null);
			}

			// LOADING ABOVE CLEARS THE AUTOCREATEDBY STRING IF AN EXISTING OBJECT WAS REFERENCED,
			// IT WON'T GET CLEARED IF NO OBJECT WAS EVER CREATED BY A REFERENCE.
			// THIS WILL RESULT IN HARD FAILURE OF SEVERAL SCENES (CANNOT FIND CHARACTER DEFINITIONS, ETC) SO THROW EXPLICIT EXCEPTION.
			foreach (T source in All)
			{
				if (!source.m_autocreatedBy.Blank())
				{
					throw (new Exception(string.Format("Non-existent {0} referenced: {1}", typeof(T).Name, source.m_autocreatedBy)));
				}
			}
		}
		
		m_allTags = new List<string>(m_recordsWithTag.Keys);
		
		// From here on, FindReferencedRecord returns null for unknown ids instead of creating
		// placeholders.
		m_doneLoading = true;
	}

	/// <summary>
	/// Returns null for an unknown id. The cache must have been created by a load or ClearCache
	/// first.
	/// </summary>
	public static T Find(string id)
	{
		if (SHOW_DEBUGGING_MESSAGES)
			Debug.Log("Found " + m_cache[(string)("id")].Count + " things.");

		if (m_cache[ (string)"id" ].ContainsKey(id))
			return m_cache[ (string)"id" ][id];
		
		return null;
	}
	
	/// <summary>
	/// During loading, an unknown id gets a placeholder record tagged with the referrer's message.
	/// If no row ever fills it, the full load throws with that message.
	/// </summary>
	public static T FindReferencedRecord(string id, string autocreatedBy)
	{
		CreateCache();
		
		 if (m_cache[ (string)"id" ].ContainsKey(id))
		{
			return m_cache[ (string)"id" ][id];
		}
		else if (m_doneLoading)
		{
			// DONE LOADING, TOO LATE FOR DEFERRED LOADING. GET OUT
			return null;
		}
		else
		{
            // IMPORTED RECORDS MAY CHAIN TO RECORDS THAT DON'T ACTUALLY EXIST ANYMORE
            // CREATE THE NEW RECORD, BUT INDICATE BY THE AUTOCREATEDBY STRING WHO CREATED
            // IT, IN CASE WE NEVER DISCOVER THE REAL RECORD WE'RE LOOKING FOR
            T newRecord = Activator.CreateInstance<T>();
            newRecord.id = id;
            newRecord.m_autocreatedBy = autocreatedBy;
            m_cache[ (string)"id" ][id] = newRecord;
            return newRecord;
		}
	}

	/// <summary>
	/// Find all records with children records with the specific tag, or null.
	/// </summary>
	/// <param name="tag">Tag.</param>
	public static List<T> FindByTag(string tag)
	{
		if (m_recordsWithTag.ContainsKey (tag))
		{
			return m_recordsWithTag[tag];
		}
		return null;
	}

	/// <summary>
	/// All the records of this type referenced by this file. This can be referenced by child classes to define their own
	/// custom static collection of their alternate type.
	/// </summary>
	/// <value>All.</value>
	public static List<T> All
	{
		get {
			// The snapshot is not refreshed when records are added to the cache later. Only a new
			// load or ClearCache resets it.
			if (m_allCached == null)
			{
				m_allCached = new List<T>(m_cache[ (string) "id" ].Values);
			}
			
			return m_allCached; 
		}
	}

	/// <summary>
	/// Gets the count of all manifested records of this type in the cache.
	/// </summary>
	/// <value>The count.</value>
	public static int Count
	{
		get 
		{ 
			if (m_cache.ContainsKey((string)"id"))
				return m_cache[ (string)"id" ].Count;

			return 0;
		}
	}
	/// <summary>
	/// All of the tags used by records of this type.
	/// </summary>
	/// <value>All tags.</value>
	public static List<string> Tags
	{
		get {
			return m_allTags;
		}
	}

	public bool HasTag(string tag)
	{
		return tags.Contains(tag);
	}

	/// <summary>
	/// Determines whether the record has all of the specified tags.
	/// </summary>
	/// <returns><c>true</c> if this record has the specified tags; otherwise, <c>false</c>.</returns>
	/// <param name="findTags">Find tags.</param>
	public bool HasTags(string[] findTags)
	{
		for (int i = 0; i < findTags.Length; i++)
		{
			if (!HasTag(findTags[i]))
				return false;
		}

		return true;
	}
	
	/// <summary>
	/// Test if a specified ID exists in this record cache.
	/// </summary>
	/// <returns><c>true</c>, if id was contained, <c>false</c> otherwise.</returns>
	/// <param name="id">Identifier.</param>
	public static bool ContainsId(string id)
	{
		if (SHOW_DEBUGGING_MESSAGES)
			Debug.Log("ID tested: " + id + " || Result: " + m_cache[ (string)"id" ].ContainsKey(id));

		return m_cache[ (string)"id" ].ContainsKey(id);
	}

	/// <summary>
	/// Special query to search for a record with a particular property type. This does not cache results, so you should
	/// Try to only do these checks not to be called all the time if possible. This was created for scenarios that don't care about IDs,
	/// like level progression or new game settings.
	/// </summary>
	/// <returns>The by property.</returns>
	/// <param name="prop">Property Name to search for</param>
	/// <param name="value">Value of the property to search for.</param>
	public static T FindByProperty(string prop, object value)
	{
		// The field type must equal value's runtime type exactly. For example, an int field
		// queried with a long returns null.
		if (typeof(T).GetField(prop) == null || typeof(T).GetField(prop).FieldType != value.GetType())
		{
			return null;
		}

		if (m_cache.ContainsKey(prop))
		{
			if (m_cache[prop].ContainsKey(value))
				return m_cache[prop][value];

			return null;
		}

		// The first query on a property builds a value-to-record index, which is kept until
		// ClearCache. Every record must have a non-null value, and no two may share one, or this
		// throws.
		m_cache.Add(prop, new Dictionary<object, T>());
		
		foreach (T source in m_cache[ (string)"id" ].Values)
		{
			object propVal = typeof(T).GetField(prop).GetValue(source);
			
			if (propVal == null || m_cache[prop].ContainsKey(propVal))
			{
				throw new Exception("Illegal attempt to fetch records on non-unique or non-ubiquitous property \"" + prop + "\" (value = '" + propVal + "'.");
			}

			m_cache[prop].Add(propVal, source);
		}

		if (m_cache[prop].ContainsKey(value))
			return m_cache[prop][value];

		return null;
	}

	/// <summary>
	/// Find all records whose property has the given value.
	/// </summary>
	/// <param name="prop">Property.</param>
	/// <param name="value">Value.</param>
	public static List<T> FindAllByProperty(string prop, object value)
	{
		FieldInfo field = typeof(T).GetField(prop);
		if (field == null || field.FieldType != value.GetType())
		{
			return null;
		}

		List<T> recs = new List<T>();

		// If FindByProperty already indexed this property, that index is used, giving at most one
		// record. Otherwise every record is scanned with Equals.
		if (m_cache.ContainsKey(prop))
		{
			if (m_cache[prop].ContainsKey(value))
				recs.Add(m_cache[prop][value]);
			return recs;
		}

		foreach (T source in m_cache["id"].Values)
		{
			if (field.GetValue(source).Equals(value))
			{
				recs.Add(source);
			}
		}

		return recs;
	}
	
	/// <summary>
	/// Initializes the cache (not the cached checks).
	/// </summary>
	private static void CreateCache()
	{
		if (m_cache == null)
		{
			m_cache = new Dictionary<string, Dictionary<object, T>>();
			m_cache.Add("id", new Dictionary<object, T>());
		}
	}
	
	/// <summary>
	/// Test if a single record has a property with a specified (string) name.
	/// </summary>
	/// <returns><c>true</c>, if for field was found, <c>false</c> otherwise.</returns>
	/// <param name="prop">Property.</param>
	private static bool CheckForField(string prop)
	{
		return (typeof(T).GetField(prop) != null);
	}
	
	/// <summary>
	/// An empty cell gives 0 and an unparsable one gives -1. For example, "12" gives 12 and "3.5"
	/// gives -1.
	/// </summary>
	private static int ParseInt(string value)
	{
		value = value.Trim();
		
		if (value == string.Empty)
		{
			return 0;
		}
		
		int intVal = -1;
		
		try
		{
			intVal = System.Convert.ToInt32(value);
		}
		catch (Exception)
		{
			if (SHOW_DEBUGGING_MESSAGES)
			Debug.Log("Parse error attempting to import value " + value + " as int; reverting to default of -1.");
			
			intVal = -1;
		}
		
		return intVal;
	}
	
	/// <summary>
	/// Invariant culture means "1.5" parses the same on every locale. An empty cell gives 0 and an
	/// unparsable one gives -1.
	/// </summary>
	private static float ParseFloat(string value)
	{
		value = value.Trim();
		
		if (value == string.Empty)
		{
			return 0;
		}
		
		float floatVal = -1;
		
		try
		{
			floatVal = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			if (SHOW_DEBUGGING_MESSAGES)
				Debug.Log("Parse error attempting to import value " + value + " as float; reverting to default of -1f.");
			
			floatVal = -1;
		}
		
		return floatVal;
	}
	
	/// <summary>
	/// Populates the property of THIS record based on the various params.
	/// </summary>
	/// <param name="prop">The name of the property in the object. Can be formatted with children strings to drill down into a deeper list -- e.g., stats.hitpoint</param>
	/// <param name="fieldName">The name of the field. Cannot be a chained name.</param>
	/// <param name="value">The val to load into the field.</param>
	private void PopulateField(string objectID, string prop, string fieldName, string value)
	{
		// Columns without a matching field were put on the ignore list, so member is non-null
		// here.
		FieldInfo member = this.GetType().GetField(fieldName);
		
		if (SHOW_DEBUGGING_MESSAGES)
			Debug.Log("POPULATING " + prop + "/FIELD " + member + " WITH VALUE " + value);
		
		if (member.FieldType == typeof (System.Int32))
		{
			member.SetValue(this, ParseInt(value));
		}
		
		else if (member.FieldType == typeof (System.String))
		{
			member.SetValue(this, value);
		}
		
		else if (member.FieldType == typeof (System.Single))
		{
			member.SetValue(this, ParseFloat(value));
		}
		
		else if (member.FieldType == typeof (System.Boolean))
		{
			// Only "true" or "TRUE" give true. "True" and "1" give false.
			member.SetValue(this, (value == "true" || value == "TRUE"));
		}
		
		else if (member.FieldType == typeof (Color))
		{
			Color readColor = value.ParseColor();
			member.SetValue(this, readColor);
		}
		
		else if (member.FieldType == typeof (Vector3))
		{
			Vector3 readVector = value.ParseVector3();
			member.SetValue(this, readVector);
		}
		
		else if (member.FieldType == typeof (Sprite))
		{
			Sprite icon = Resources.Load<Sprite>(value);
			member.SetValue(this, icon);
		}
		
		else if (member.FieldType == typeof (Expression))
		{
			Expression exp = null;
			
			try
			{
				exp = new Expression(value);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0} with id '{1}': expression in field {2}:\n{3}", typeof(T).Name, objectID, member.Name, ex.Message));
			}
			
			member.SetValue(this, exp);
		}
		

		else if (member.FieldType == typeof (CodeSnippet))
		{
			CodeSnippet script = null;
			
			// A blank cell leaves the field as it was.
			if (!value.Blank())
			{
				try
				{
					script = new CodeSnippet(value);
				}
				catch (Exception ex)
				{
					throw new Exception(string.Format("{0} with id '{1}': script snippet in field {2}:\n{3}", typeof(T).Name, objectID, member.Name, ex.Message));
				}
				
				member.SetValue(this, script);
			}
		}
		
		else if (member.FieldType == typeof(GameObject))
		{
			// An empty path leaves the field unset, and a prefab that fails to load throws. The
			// list form below skips missing prefabs instead.
			if (value != string.Empty)
			{
				GameObject go = Resources.Load<GameObject>(value);
				
				if (go != (GameObject)null)
				{
					member.SetValue(this, go);
				}
				else
				{
					throw new Exception(string.Format("{0} with id '{1}': can't load prefab '{2}' in field {3}", typeof(T).Name, objectID, value, member.Name));
				}
			}
		}
		
		else if (member.FieldType == typeof(ScriptableObject))
		{
			if (value != string.Empty)
			{
				ScriptableObject so = Resources.Load<ScriptableObject>(value);
				
				if (so != (ScriptableObject)null)
				{
					member.SetValue(this, so);
				}
				else
				{
					throw new Exception(string.Format("{0} with id '{1}': can't load ScriptableObject '{2}' in field {3}", typeof(T).Name, objectID, value, member.Name));
				}
			}
		}
		
		
		// SPLIT THE LIST INTO MULTIPLE VALUES FOR COMMA-SEPARATED LISTS
		else if (member.FieldType.IsGenericType && member.FieldType.GetGenericTypeDefinition() == typeof(List<>))
		{
			Type elementType = member.FieldType.GetGenericArguments()[0];
			
			if (elementType == typeof (string))
			{
				// Tags are not trimmed, so "a, b" yields "a" and " b". Each tag also registers
				// this record in the tag index.
				if (fieldName == "tags")
				{
					foreach (string tag in value.Split(','))
					{
						if (tag.Blank()) continue;

						member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { tag } );
						
						if (!m_recordsWithTag.ContainsKey(tag))
						{
							m_recordsWithTag.Add(tag, new List<T>());
						}

						m_recordsWithTag[tag].Add(this as T);
					}
				}
				else
				{
					foreach (string result in value.Split(','))
					{
						if (result.Blank()) continue;
						
						member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { result } );
					}
				}
			}
			else if (elementType == typeof (System.Int32))
			{
				string cleanup = value.Trim();

				if (!cleanup.Blank())
				{
					foreach (string intValue in cleanup.Split(','))
					{
						int intResult = 0;
						try
						{
							// Each entry must parse, so an empty entry such as the middle of
							// "1,,2" throws.
							intResult = int.Parse(intValue);
						}
						catch (Exception)
						{
							throw new Exception(string.Format
							                    ("{0} with id '{1}' field {2}: invalid number in '{3}'", typeof(T).Name, objectID, member.Name, value)
							                    );
						}
						
						member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { intResult } );
					}
				}
			}

			else if (elementType == typeof(GameObject))
			{
				string cleanup = value.Trim();
				
				if (!cleanup.Blank())
				{
					foreach (string goValue in cleanup.Split(','))
					{
						if (goValue.Blank())
							continue;

						GameObject go = Resources.Load<GameObject>(goValue);
						
						if (go != (GameObject)null)
						{
							member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { go } );
						}
					}
				}
			}
			else if (elementType == typeof(ScriptableObject))
			{
				string cleanup = value.Trim();
				
				if (!cleanup.Blank())
				{
					foreach (string soValue in cleanup.Split(','))
					{
						if (soValue.Blank())
							continue;
						
						ScriptableObject so = Resources.Load<ScriptableObject>(soValue);
						
						if (so != (ScriptableObject)null)
						{
							member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { so } );
						}
					}
				}
			}
			else if (elementType.IsEnum)
			{
				string cleanup = value.Trim();
				
				if (!cleanup.Blank())
				{
					foreach (string enumValue in cleanup.Split(','))
					{
						if (enumValue.Blank())
							continue;

						// Spaces become underscores before the enum lookup. For example, "Big Cat"
						// looks up Big_Cat.
						FieldInfo entry = elementType.GetField(enumValue.Replace(' ', '_'));

						if (entry != null)
						{
							member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { entry.GetRawConstantValue() } );
						}
						else
						{
							throw (new Exception(
								string.Format("{0} with id '{1}': field {2} enum type {3} value '{4}' is not valid", 
								              typeof(T).Name, objectID, member.Name, member.FieldType.Name, enumValue)));
						}
					}
				}
			}

			else if (elementType.IsSubclassOf(typeof(BaseRecordType)) && !value.Blank())
			{
				// Each id is resolved through the element type's FindReferencedRecord. The message
				// passed becomes the placeholder's creator if the id is not loaded yet.
				MethodInfo referenceLoader = elementType.GetMethod("FindReferencedRecord", (BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
				
				if (referenceLoader != null)
				{
					foreach (string enumValue in value.Split(','))
					{
						string errorMsg = string.Format("{0} with id '{1}' field {2} references {3} with id '{4}'", 
						                                typeof(T).Name, objectID, prop, elementType, enumValue);
						
						object result = referenceLoader.Invoke(null, new object[] { enumValue, errorMsg });
						
						if (result != null)
						{
							member.FieldType.GetMethod("Add").Invoke(member.GetValue(this), new object[] { result} );
						}
						else
						{
							string errorString = string.Format("{0} with id '{1}': field {2}: {3} with id '{4}' wasn't found", 
							                                   typeof(T).Name, objectID, member.Name, elementType.Name, enumValue);
							throw new Exception(errorString);
						}
					}
				}
			}
		}
		
		else if (member.FieldType.IsSubclassOf(typeof(BaseRecordType)))
		{
            if (SHOW_DEBUGGING_MESSAGES)
            {
                Debug.LogFormat("Class is {0}; value is {1}", member.FieldType, value);
            }
            if (value != string.Empty)
			{
				MethodInfo referenceLoader = member.FieldType.GetMethod("FindReferencedRecord", (BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy));
				
				if (referenceLoader != null)
				{
					string errorMsg = string.Format("{0} with id '{1}' field {2} references {3} with id '{4}'", 
					                                typeof(T).Name, objectID, prop, member.FieldType, value);
					
					// Null comes back only when the target type has finished loading and has no
					// such id.
					object result = referenceLoader.Invoke(null, new object[] { value, errorMsg });
					
					if (result != null)
					{
						member.SetValue(this, result);
					}
					else
					{
						throw new Exception(string.Format("{0} with id '{1}': field {2}: {3} with id '{4}' wasn't found", 
						                                          typeof(T).Name, objectID, prop, member.FieldType, value));
					}
				}
			}
		}
		
		else if (member.FieldType.IsSubclassOf(typeof(ResourceRefBase)))
		{
			if (value != string.Empty)
			{
				// The field's generic argument picks the asset type passed to ResourceSystem.Load.
				Type refType = member.FieldType.GetGenericArguments()[0];
				
				MethodInfo loadInfo = typeof(ResourceSystem).GetMethod("Load");
				if (loadInfo != null)
				{
					MethodInfo generic = loadInfo.MakeGenericMethod(refType);
					if (generic != null)
					{
						object result = generic.Invoke(ResourceSystem.Instance, new object[]{value });
						member.SetValue(this, result);
					}
				}

			}
		}
		
		else if (member.FieldType.IsEnum)
		{
			// Spaces become underscores before the lookup. An unknown name throws with the record
			// and field named.
			FieldInfo entry = member.FieldType.GetField(value.Replace(' ', '_'));
			
			if (entry != null)
			{
				member.SetValue(this, entry.GetRawConstantValue());
			}
			else
			{
				throw (new Exception(
					string.Format("{0} with id '{1}': field {2} enum type {3} value '{4}' is not valid", 
					              typeof(T).Name, objectID, member.Name, member.FieldType.Name, value)));
			}
		}
	}
}
