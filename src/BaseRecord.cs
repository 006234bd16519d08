/*
 * Reference-counts a record's resources. AddRefResources and ReleaseResources visit the resources
 * from GetReferencedResources, then recurse into each record from GetReferencedRecords, skipping
 * nulls. Both lists are empty unless a subclass overrides them.
 */
using BC;
using System.Collections.Generic;

public class BaseRecordType
{
	public void AddRefResources()
	{
		foreach (ResourceRefBase referencedResource in GetReferencedResources())
		{
			if (referencedResource != null)
			{
				referencedResource.AddRef();
			}
		}
		foreach (BaseRecordType referencedRecord in GetReferencedRecords())
		{
			if (referencedRecord != null)
			{
				referencedRecord.AddRefResources();
			}
		}
	}

	public void ReleaseResources()
	{
		foreach (ResourceRefBase referencedResource in GetReferencedResources())
		{
			if (referencedResource != null)
			{
				referencedResource.Release();
			}
		}
		foreach (BaseRecordType referencedRecord in GetReferencedRecords())
		{
			if (referencedRecord != null)
			{
				referencedRecord.ReleaseResources();
			}
		}
	}

	public virtual IEnumerable<ResourceRefBase> GetReferencedResources()
	{
		yield break;
	}

	public virtual IEnumerable<BaseRecordType> GetReferencedRecords()
	{
		yield break;
	}
}
