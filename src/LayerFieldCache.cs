/*
 * Remembers the field list for one layer and field name pair in static state, a single entry
 * shared by all callers. A lookup hits only for the same layer instance and the same field name;
 * otherwise it returns null.
 */
using PCSWMM;
using PCSWMM.LyrProp;
using System.Collections.Generic;
using TatukGIS.NDK;

internal class LayerFieldCache
{
	private static List<PCSWMM.LyrProp.TField> cachedFields;

	private static TGIS_LayerVector cachedLayer;

	private static string cachedFieldName;

	public static void CacheFields(TGIS_LayerVector layer, string fieldName)
	{
		try
		{
			// If GetFieldsByNames throws, the exception is swallowed before any assignment, so the
			// previous entry stays intact.
			cachedFields = LayerFieldConfig.GetFieldsByNames(layer, new string[1] { fieldName });
			cachedLayer = layer;
			cachedFieldName = fieldName;
		}
		catch
		{
		}
	}

	public static void ClearCache()
	{
		cachedFields = null;
		cachedLayer = null;
		cachedFieldName = null;
	}

	public static List<PCSWMM.LyrProp.TField> GetCachedFields(TGIS_LayerVector layer, string fieldName)
	{
		// Compares layers by reference, so an equal but distinct layer object misses the cache.
		if (ReferenceEquals(cachedLayer, layer) && cachedFieldName == fieldName)
		{
			return cachedFields;
		}
		return null;
	}
}
