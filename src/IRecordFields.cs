/*
 * Getter and setter pairs for name, order, level, path, count, caption, size and modified time;
 * GetId has no setter, so the id is read-only here.
 */
using System;

public interface IRecordFields
{
	string GetName();

	void SetName(string name);

	int GetOrder();

	void SetOrder(int order);

	int GetLevel();

	void SetLevel(int level);

	string GetPath();

	void SetPath(string path);

	int GetCount();

	void SetCount(int count);

	string GetCaption();

	void SetCaption(string caption);

	long GetSize();

	void SetSize(long size);

	DateTime GetModified();

	void SetModified(DateTime modified);

	int GetId();
}
