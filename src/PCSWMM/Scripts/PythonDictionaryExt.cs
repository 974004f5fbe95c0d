/*
 * Subclasses the IronPython dictionary so non-generic enumeration yields its keys, and so reading
 * a key that is not present returns null.
 */
using System.Collections;
using IronPython.Runtime;

namespace PCSWMM.Scripts;

internal class PythonDictionaryExt : PythonDictionary, IEnumerable
{
	IEnumerator IEnumerable.GetEnumerator()
	{
		DictionaryKeyView keyList = keys();
		foreach (object key in keyList)
		{
			yield return key;
		}
	}

	public override object this[object key]
	{
		get
		{
			return getItemByKey(key);
		}
		set
		{
			base[key] = value;
		}
	}

	private object getItemByKey(object key)
	{
		object value;
		if (ContainsKey(key) && TryGetValue(key, out value))
		{
			return value;
		}
		return null;
	}
}
