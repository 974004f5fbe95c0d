/*
 * Store of BaseFavorite items supporting add, rename, delete, save, load and a selected item;
 * TryAdd, Save and LoadList report success as bool.
 */
using System.Collections.Generic;
using PCSWMM;

public interface IFavoriteStore
{
	bool TryAdd(BaseFavorite favorite);

	void Rename(string name);

	void Delete(string name);

	string GetName();

	string GetPath();

	bool Save(string name, string path, bool overwrite);

	bool LoadList(List<BaseFavorite> favorites);

	bool IsEmpty();

	bool IsValid();

	BaseFavorite GetSelected();

	void Reset();
}
