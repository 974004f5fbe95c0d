using System;

using System.Collections.Generic;





using static SwmmInputWriter;

using static AppHelpers;



using static FieldCatalog;



namespace PCSWMM

{
    /// <summary>

    /// Inlet Usage

    /// </summary>

    [System.Serializable]

    public class TInletUsage : TEntity

    {

        /// <summary>

        /// Constructor

        /// </summary>

        internal TInletUsage()

        {

            ObjType = 37;

            ID = string.Empty;

            // 8 data fields and 5 uncertainty slots.
            Data = new string[8];

            UncertainData = new int[5];



            // Copy default data

            CopyStringArray(FormInletUsage.DefaultValues, Data);

        }



        /// <summary>

        /// Copies

        /// </summary>

        /// <returns></returns>

        public override TObject Clone()

        {

            // The copy covers ID, Data and uncertainty values. User uncertainty is not copied.
            var t = new TInletUsage();

            t.ID = this.ID;

            CopyStringArray(Data, t.Data);



            // These should not be the same object

            this.UncertainData.CopyTo(t.UncertainData, 0);

            return t;

        }



        /// <summary>

        /// Ensures that Inlet Usage ID and the inlet name are not empty

        /// </summary>

        internal bool IsValid()

        {

            // As a side effect, ID is synced from Data[0] before the check. Whitespace-only names
            // pass.
            this.ID = Data[0];

            if (string.IsNullOrEmpty(this.ID)) return false;

            if (string.IsNullOrEmpty(Data[1])) return false;



            return true;

        }



        /// <summary>

        /// ToString()

        /// </summary>

        /// <returns></returns>

        public override string ToString()

        {

            return ID;

        }



        /// <summary>

        /// Gets the record to write to file

        /// </summary>

        /// <returns></returns>

        internal string FormatRecord(char cc)

        {

            string data;



            // The first two fields are 16 characters wide and the rest are 9.
            data = cc.ToString() + PadField(16, this.Data[0], 0, 0);

            data += cc.ToString() + PadField(16, this.Data[1], 0, 0);

            data += cc.ToString() + PadField(9, this.Data[2], 0, 0);

            data += cc.ToString() + PadField(9, this.Data[3], 0, 0);

            data += cc.ToString() + PadField(9, this.Data[4], 0, 0);

            data += cc.ToString() + PadField(9, this.Data[5], 0, 0);

            data += cc.ToString() + PadField(9, this.Data[6], 0, 0);



            // Only output if not equal to the first mode

            if (!EqualsIgnoreCaseTrimmed(this.Data[7], FormInletUsage.ModeNames[0]))

            {

                // Data[7] is omitted when it equals the first mode name, ignoring case and
                // surrounding whitespace. That record then has seven fields.
                data += cc.ToString() + PadField(9, this.Data[7], 0, 0);

            }



            return data;

        }



        /// <summary>

        /// Sets the data field for a record's header index

        /// </summary>

        /// <param name="headerIndex"></param>

        /// <param name="text"></param>

        internal bool SetDataField(int headerIndex, string text)

        {

            int headerIx = -1;

            bool gotData = false;



            // Header index n maps to Data[n-1] for 1 to 8. Any other index returns false and
            // leaves Data unchanged.
            if (headerIndex == 1) headerIx = 0;

            else if (headerIndex == 2) headerIx = 1;

            else if (headerIndex == 3) headerIx = 2;

            else if (headerIndex == 4) headerIx = 3;

            else if (headerIndex == 5) headerIx = 4;

            else if (headerIndex == 6) headerIx = 5;

            else if (headerIndex == 7) headerIx = 6;

            else if (headerIndex == 8) headerIx = 7;



            if (headerIx >= 0)

            {

                this.Data[headerIx] = text;

                gotData = true;

            }



            return gotData;

        }

    }

}
