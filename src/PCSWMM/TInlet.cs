/*
 * Holds one inlet's text fields in Data and its uncertainty levels in UncertainData, with
 * InletType choosing which Data slots matter. SetParameter fills slots from a parsed record
 * according to the record's type code in data[1], and FormatLine writes the same slots back in the
 * same order. Types 0 and 4 use slots 0 to 4, types 1 and 5 use slots 5 to 7, type 3 uses slots 8
 * and 9, and type 6 uses slots 10 and 11. Type 2 uses both the 0–4 and 5–7 groups and produces two
 * records.
 */
using System;

using System.Collections.Generic;





using System.Windows.Forms;

using static AppHelpers;



namespace PCSWMM
{
    /// <summary>

    /// Inlet definition

    /// </summary>

    [Serializable]

    public class TInlet : TEntity

    {

        /// <summary>

        /// Constructor

        /// </summary>

        public TInlet()

        {

            ObjType = 36;

            ID = string.Empty;

            // Twelve slots cover every inlet type's layout at once, so changing InletType keeps
            // the other types' values.
            Data = new string[12];

            UncertainData = new int[8];



            // Copy default data

            CopyStringArray(FormInlet.DefaultInletData, Data);

        }



        internal string GetTypeName()

        {

            // An InletType outside the name list gives an empty name instead of an index error.
            if (InletType >= 0 && InletType < FormInlet.GetInletTypeNames().Length)

            {

                return FormInlet.GetInletTypeNames()[InletType];

            }



            return string.Empty;

        }



        /// <summary>

        /// True if the inlet's group matches the given group, or the inlet is in group 3

        /// </summary>

        /// <param name="weirSubType"></param>

        internal bool MatchesGroup(int weirSubType)

        {

            // Types 4 and 5 fall in group 2, type 6 in group 3, and all others in group 1; for
            // example, type 5 matches 2 but not 1.
            int x;



            if (InletType == 4)

            {

                x = 2;

            }

            else if (InletType == 5)

            {

                x = 2;

            }

            else if (InletType == 6)

            {

                x = 3;

            }

            else

            {

                x = 1;

            }



            // Group 3 matches any requested group.
            return (x == weirSubType || x == 3);

        }



        /// <summary>
        /// The new instance's constructor already sized Data and UncertainData, so both are filled
        /// in place rather than shared with this one.
        /// </summary>
        public override TObject Clone()

        {

            var t = new TInlet();

            t.ID = this.ID;

            t.InletType = this.InletType;

            CopyStringArray(Data, t.Data);



            // These should not be the same object

            this.UncertainData.CopyTo(t.UncertainData, 0);



            return t;

        }



        /// <summary>

        /// Returns the inlet's file record.  Inlets of type 2 also return a second record.

        /// </summary>

        /// <param name="cc"></param>

        /// <param name="extraLine"></param>

        /// <returns></returns>

        internal string FormatLine(char cc, out string extraLine)

        {

            extraLine = null;



            string data = string.Empty;



            if (this.InletType == 6)

            {

                // Each field is preceded by the separator cc and padded to a fixed width by
                // PadField.
                data += cc.ToString() + SwmmInputWriter.PadField(16, FormInlet.InletTypeCodes[6], 0, 0);



                // Slot 10 is preferred, and slot 11 is written only when slot 10 is empty.
                if (this.Data[10].Length > 0)

                {

                    data += cc.ToString() + SwmmInputWriter.PadField(16, this.Data[10], 0, 0);

                }

                else

                {

                    data += cc.ToString() + SwmmInputWriter.PadField(16, this.Data[11], 0, 0);

                }

            }



            else if (this.InletType == 3)

            {

                data += cc.ToString() + SwmmInputWriter.PadField(16, FormInlet.InletTypeCodes[3], 0, 0);



                for (int ii = 8; ii <= 9; ii++)

                {

                    data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[ii], 0, 0);

                }

            }



            else if (this.InletType == 4 ||

                    this.InletType == 0)

            {

                // Type 4 shares the primary layout with type 0 but writes its own type code.
                data = FormatPrimaryPart(cc);

            }



            else if (this.InletType == 1 ||

                     this.InletType == 5)

            {

                data = FormatSecondaryPart(cc);

            }



            else if (this.InletType == 2)

            {

                // Type 2 writes the primary part with code 0 here and the secondary part with code
                // 1 as a separate record in extraLine.
                data = FormatPrimaryPart(cc);

                extraLine = FormatSecondaryPart(cc);

            }



            return data;

        }



        /// <summary>

        /// Sets inlet fields from a record's values

        /// </summary>

        /// <param name="data"></param>

        /// <param name="headerIndex"></param>

        /// <param name="text"></param>

        internal bool SetParameter(string[] data, int headerIndex, string text)

        {

            int headerIx = -1;

            bool gotData = false;

            // The type comes from the record's code column, not from InletType, so one record can
            // be read before InletType is set.
            var inletType = SwmmInputWriter.IndexOfOption(FormInlet.InletTypeCodes, data[1]);

            // An unrecognized code sets nothing.
            if (inletType < 0) return false;



            if (inletType == 6)

            {

                if (headerIndex == 2)

                {

                    headerIx = 10;

                    // Slot 11 also receives the text, while slot 10 gets it through headerIx
                    // below, so both slots hold the same value.
                    this.Data[11] = text;

                }

            }



            else if (inletType == 3)

            {

                if (headerIndex == 2)

                {

                    headerIx = 8;

                }

                else if (headerIndex == 3)

                {

                    headerIx = 9;

                }

            }



            else if (inletType == 0 ||

                     inletType == 4)

            {

                // Header positions follow FormatPrimaryPart's write order: positions 2 and 3 go to
                // slots 1 and 2, and position 4 goes to slot 0.
                switch (headerIndex)

                {

                    case 2:

                        headerIx = 1;

                        break;

                    case 3:

                        headerIx = 2;

                        break;

                    case 4:

                        headerIx = 0;

                        break;

                    case 5:

                        headerIx = 3;

                        break;

                    case 6:

                        headerIx = 4;

                        break;

                }

            }



            else if (inletType == 1 ||

                     inletType == 5)

            {

                switch (headerIndex)

                {

                    case 2:

                        headerIx = 5;

                        break;

                    case 3:

                        headerIx = 6;

                        break;

                    case 4:

                        headerIx = 7;

                        break;

                }

            }



            if (headerIx >= 0)

            {

                this.Data[headerIx] = text;

                gotData = true;

            }



            // False when the type and position map to no slot. This includes a type 2 code, for
            // which no branch is given.
            return gotData;

        }



        /// <summary>

        /// Gets inlet data per file text

        /// </summary>

        /// <param name="cc"></param>

        /// <returns></returns>

        private string FormatPrimaryPart(char cc)

        {

            int ix;

            if (this.InletType == 4)

            {

                ix = 4;

            }

            else

            {

                ix = 0;

            }



            string data = string.Empty;



            data += cc.ToString() + SwmmInputWriter.PadField(16, FormInlet.InletTypeCodes[ix], 0, 0);

            data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[1], 0, 0);

            data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[2], 0, 0);

            // Slot 0 is written after slots 1 and 2, with a 16-character width.
            data += cc.ToString() + SwmmInputWriter.PadField(16, this.Data[0], 0, 0);



            // Slots 3 and 4 are written only when slot 0 reads GENERIC, ignoring case and
            // surrounding spaces.
            if (EqualsIgnoreCaseTrimmed(this.Data[0], "GENERIC"))

            {

                data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[3], 0, 0);

                data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[4], 0, 0);

            }



            return data;

        }



        /// <summary>

        /// Gets inlet data per file text

        /// </summary>

        /// <param name="cc"></param>

        /// <returns></returns>

        private string FormatSecondaryPart(char cc)

        {

            int ix;

            if (this.InletType == 5)

            {

                ix = 5;

            }

            else

            {

                ix = 1;

            }



            string data = string.Empty;



            data += cc.ToString() + SwmmInputWriter.PadField(16, FormInlet.InletTypeCodes[ix], 0, 0);

            data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[5], 0, 0);

            data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[6], 0, 0);



            // Type 5 never writes slot 7, even though SetParameter can fill it for type 5.
            if (this.InletType == 1 || this.InletType == 2)

            {

                data += cc.ToString() + SwmmInputWriter.PadField(8, this.Data[7], 0, 0);

            }



            return data;

        }



        /// <summary>

        /// Index into the inlet type codes

        /// </summary>

        public int InletType { get; internal set; }

    }

}
