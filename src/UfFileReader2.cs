/*
 * Parses one UF radar record held in a byte array, reading every field eagerly in the constructor.
 * Numbers are big-endian 16-bit words, and offsets stored in the record are 1-based word indexes
 * turned into byte offsets by (n - 1) * 2. The mandatory header at byte 0 gives the offsets of an
 * optional header and of the data header. The data header gives the field count, each field's
 * position entry points to a field header, and that header points to the field's bins. Field
 * layouts come from the UfFieldSpecs tables read by ReadFields, and any read past the end of the
 * array throws InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PCSWMM;


internal class UfFileReader2
{
    private Dictionary<string, object> mandatoryHeader;
    private Dictionary<string, object> optionalHeader;
    private Dictionary<string, object> dataHeader;
    private List<Dictionary<string, object>> fieldPositions;
    private List<object> fieldHeaders;
    private List<short[]> fieldData;

    internal UfFileReader2(byte[] data)
    {
        this.mandatoryHeader = this.ReadFields(data, 0, UfFieldSpecs.UfHeaderFields);
        this.optionalHeader = null;
        // An offset of 0 means the record has no optional header, and optionalHeader then stays
        // null.
        object obj = this.mandatoryHeader["offset_optional_header"];
        if (obj is int)
        {
            int num = (int)obj;
            if (num != 0)
            {
                int startIndex = (num - 1) * 2;
                this.optionalHeader = this.ReadFields(data, startIndex, UfFieldSpecs.UfSiteFields);
            }
        }
        // Example: an offset_data_header of 50 gives byte 98. Unlike the optional offset above,
        // this cast requires the value to be an int.
        int num2 = ((int)this.mandatoryHeader["offset_data_header"] - 1) * 2;
        this.dataHeader = this.ReadFields(data, num2, UfFieldSpecs.UfRayFields);
        this.fieldPositions = new List<Dictionary<string, object>>();
        obj = this.dataHeader["record_nfields"];
        if (obj is int)
        {
            int num3 = (int)obj;
            for (int i = 0; i < num3; i++)
            {
                // Position entries follow the first 6 bytes of the data header, 4 bytes each. With
                // the data header at byte 98, field 0's entry starts at byte 104 and field 1's at
                // byte 108.
                this.fieldPositions.Add(this.ReadFields(data, num2 + 6 + i * 4, UfFieldSpecs.UfDataFields));
            }
        }
        this.fieldHeaders = new List<object>();
        this.fieldData = new List<short[]>();
        // This must run after all position entries are read, because ReadFieldData looks them up
        // by index. ReadFieldData also appends to fieldHeaders, which keeps both lists aligned by
        // field index.
        obj = this.dataHeader["record_nfields"];
        if (obj is int)
        {
            int num4 = (int)obj;
            for (int i = 0; i < num4; i++)
            {
                this.fieldData.Add(this.ReadFieldData(data, i));
            }
        }
    }

    internal int GetSweepNumber()
    {
        return (int)this.mandatoryHeader["sweep_number"];
    }

    /// <summary>
    /// Walks the spec rows in order from offset, each row giving a name and a type code. "h" reads
    /// a signed big-endian 16-bit value and stores it as an int. A code ending in "s" reads that
    /// many ASCII bytes, so "8s" reads 8 bytes. A row with any other code adds no key and consumes
    /// no bytes. A repeated name throws from Dictionary.Add.
    /// </summary>
    private Dictionary<string, object> ReadFields(byte[] data, int offset, string[,] fields)
    {
        int length = fields.GetLength(0);
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        for (int i = 0; i < length; i++)
        {
            if (fields[i, 1] == "h")
            {
                UfFileReader2.EnsureRange(data, offset, 2L);
                byte[] array = new byte[2];
                // The bytes are swapped before BitConverter, which uses the machine's byte order;
                // on little-endian hosts this yields the big-endian value.
                array[0] = data[offset + 1];
                array[1] = data[offset];
                offset += 2;
                int value = (int)BitConverter.ToInt16(array, 0);
                dictionary.Add(fields[i, 0], value);
            }
            else if (fields[i, 1].EndsWith("s"))
            {
                int num = AppHelpers.ToIntOrZero(fields[i, 1].Substring(0, fields[i, 1].Length - 1));
                UfFileReader2.EnsureRange(data, offset, (long)num);
                string value2 = Encoding.ASCII.GetString(data, offset, num);
                offset += num;
                dictionary.Add(fields[i, 0], value2);
            }
        }
        return dictionary;
    }

    /// <summary>
    /// Reads field fieldIndex. Its header is found through the position entry's
    /// offset_field_header, and its bins through the header's data_offset; both are word offsets.
    /// </summary>
    private short[] ReadFieldData(byte[] data, int fieldIndex)
    {
        Dictionary<string, object> dictionary = this.fieldPositions[fieldIndex];
        int value = (AppHelpers.ToIntOrZero(dictionary["offset_field_header"]) - 1) * 2;
        Dictionary<string, object> dictionary2 = this.ReadFields(data, value, UfFieldSpecs.UfMomentFields);
        this.fieldHeaders.Add(dictionary2);
        int value2 = (AppHelpers.ToIntOrZero(dictionary2["data_offset"]) - 1) * 2;
        // For velocity data types, a field header exactly 42 bytes long carries extra fields at
        // byte 38 of the header. These are read with UfSpareFields and merged over the header's
        // values. Example: a header at byte 200 with data at byte 242 qualifies, and the read
        // starts at byte 238.
        if (this.IsVelocityType(dictionary["data_type"].ToString()) && value2 - value == 42)
        {
            Dictionary<string, object> dictionary3 = this.ReadFields(data, value + 38, UfFieldSpecs.UfSpareFields);
            this.MergeInto(dictionary2, dictionary3);
        }
        // The bins come back as raw 16-bit values without scaling. BlockCopy copies bytes in
        // machine order, which is why ReadSwappedBytes reorders them first.
        int num = (int)dictionary2["nbins"];
        byte[] src = this.ReadSwappedBytes(data, value2, num);
        short[] array = new short[num];
        Buffer.BlockCopy(src, 0, array, 0, src.Length);
        return array;
    }

    private byte[] ReadSwappedBytes(byte[] data, int offset, int count)
    {
        if (count < 0)
        {
            throw new InvalidDataException("Invalid bin count in UF record.");
        }
        // Negative counts are rejected above, and count * 2 is taken as long for the range check.
        UfFileReader2.EnsureRange(data, offset, (long)count * 2L);
        byte[] array = new byte[count * 2];
        int num = 0;
        for (int i = 0; i < count; i++)
        {
            array[num + 1] = data[offset];
            array[num] = data[offset + 1];
            num += 2;
            offset += 2;
        }
        return array;
    }

    /// <summary>
    /// Uses long arithmetic so that offset plus length cannot wrap around int and slip past the
    /// check. A negative offset or length also fails.
    /// </summary>
    private static void EnsureRange(byte[] data, int offset, long length)
    {
        if (offset < 0 || length < 0L || (long)offset + length > (long)data.Length)
        {
            throw new InvalidDataException("UF record extends beyond the end of the data.");
        }
    }

    /// <summary>
    /// Source values replace target values that share the same key.
    /// </summary>
    private void MergeInto(Dictionary<string, object> target, Dictionary<string, object> source)
    {
        foreach (KeyValuePair<string, object> keyValuePair in source)
        {
            if (target.ContainsKey(keyValuePair.Key))
            {
                target[keyValuePair.Key] = keyValuePair.Value;
            }
            else
            {
                target.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }

    private bool IsVelocityType(string dataType)
    {
        string[] array = new string[]
        {
                "VF",
                "VE",
                "VR",
                "VT",
                "VP"
        };
        int i = 0;
        while (i < array.Length)
        {
            if (!(array[i] == dataType))
            {
                i++;
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Years below 1900 get 2000 added, so 15 becomes 2015. Hour 24 is accepted only as exactly
    /// 24:00:00, which becomes the midnight starting the next day by adding one second to 23:59:59,
    /// rolling month and year as needed. Any other out-of-range part makes the DateTime constructor
    /// throw.
    /// </summary>
    internal DateTime GetTimestamp()
    {
        int num = AppHelpers.ToIntOrZero(this.mandatoryHeader["year"]);
        if (num < 1900)
        {
            num += 2000;
        }
        int num2 = AppHelpers.ToIntOrZero(this.mandatoryHeader["month"]);
        int num3 = AppHelpers.ToIntOrZero(this.mandatoryHeader["day"]);
        int num4 = AppHelpers.ToIntOrZero(this.mandatoryHeader["hour"]);
        int num5 = AppHelpers.ToIntOrZero(this.mandatoryHeader["minute"]);
        int num6 = AppHelpers.ToIntOrZero(this.mandatoryHeader["second"]);
        if (num4 == 24 && num5 == 0 && num6 == 0)
        {
            DateTime dateTime = new DateTime(num, num2, num3, 23, 59, 59);
            dateTime = dateTime.AddSeconds(1.0);
            return dateTime;
        }
        return new DateTime(num, num2, num3, num4, num5, num6);
    }

    /// <summary>
    /// The seconds field counts 64ths of a second. Example: 45 degrees, 30 minutes and 1920 stored
    /// seconds give 30 s, so 45 + (30 + 30/60)/60 = 45.508333.
    /// </summary>
    internal double GetLatitude()
    {
        double num = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["latitude_degrees"]);
        double num2 = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["latitude_minutes"]);
        double num3 = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["latitude_seconds"]) / 64.0;
        return num + (num2 + num3 / 60.0) / 60.0;
    }

    /// <summary>
    /// Uses the same arithmetic as GetLatitude.
    /// </summary>
    internal double GetLongitude()
    {
        double num = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["longitude_degrees"]);
        double num2 = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["longitude_minutes"]);
        double num3 = AppHelpers.ToDoubleOrZero(this.mandatoryHeader["longitude_seconds"]) / 64.0;
        return num + (num2 + num3 / 60.0) / 60.0;
    }

    internal double GetHeightAboveSeaLevel()
    {
        return (double)AppHelpers.ToIntOrZero(this.mandatoryHeader["height_above_sea_level"]);
    }

    /// <summary>
    /// Longitude comes first, then latitude, each formatted with the current culture.
    /// </summary>
    public override string ToString()
    {
        return this.GetLongitude().ToString() + ", " + this.GetLatitude().ToString();
    }
}
