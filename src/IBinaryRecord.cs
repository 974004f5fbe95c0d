/*
 * Contract for reading a record's title, min, max, step, flags, kind, label and count, with access
 * to its BinaryReader.
 */
using System.IO;

public interface IBinaryRecord
{
	string ReadTitle();

	double ReadMinValue();

	double ReadMaxValue();

	double ReadStep();

	short ReadFlags();

	short ReadKind();

	void WriteTitle(string title);

	string ReadLabel();

	void Skip();

	BinaryReader GetReader();

	int ReadCount();
}
