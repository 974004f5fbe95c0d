/*
 * Exposes a channel transect to scripts: its comment, eight numeric parameters kept as text in the
 * base object's Data slots 0 to 7, and its station and elevation points. Points live in two
 * parallel lists, Xdata and Ydata, which every method here changes together so that index i in one
 * matches index i in the other. add_data keeps stations in ascending order, while assigning Data
 * stores points in the order given. Each successful change ends with Changed.
 */
using System;
using System.Linq;

namespace PCSWMM.Scripts
{
    public class PyTransect : PyNonVisualObject
    {
        /// <summary>
        /// Null when the object passed to SetObject isn't a TTransect; only Description checks for
        /// that.
        /// </summary>
        private TTransect transect;

        internal override void SetObject(TObject tobject, TBaseProject project)
        {
            transect = tobject as TTransect;
            base.SetObject(tobject, project);
        }

        public string Description
        {
            get
            {
                return transect?.Comment;
            }

            set
            {
                if (transect != null)
                {
                    transect.Comment = value;
                    Changed();
                }
            }
        }

        public object LeftBankN
        {
            get
            {
                // Parameter getters parse the slot as a double, giving 0 when it cannot be parsed.
                // Setters pass the slot index and value to the base class's SetVauleProp.
                return AppHelpers.ParseDoubleOrZero(Object.Data[0]);
            }

            set
            {
                SetVauleProp(0, value);
            }
        }

        public object RightBankN
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[1]);
            }

            set
            {
                SetVauleProp(1, value);
            }
        }

        public object ChannelN
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[2]);
            }

            set
            {
                SetVauleProp(2, value);
            }
        }

        public object LeftBankStation
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[3]);
            }

            set
            {
                SetVauleProp(3, value);
            }
        }

        public object RightBankStation
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[4]);
            }

            set
            {
                SetVauleProp(4, value);
            }
        }

        public object StationsModifier
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[5]);
            }

            set
            {
                SetVauleProp(5, value);
            }
        }

        public object ElevationsModifier
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[6]);
            }

            set
            {
                SetVauleProp(6, value);
            }
        }

        public object MeanderModifier
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(Object.Data[7]);
            }

            set
            {
                SetVauleProp(7, value);
            }
        }

        public PyPair[] Data
        {
            get
            {
                return getData();
            }

            set
            {
                setData(value);
            }
        }

        private void setData(PyPair[] data)
        {
            transect.Xdata.Clear();
            transect.Ydata.Clear();

            for (int i = 0; i < data.Length; i++)
            {
                transect.Xdata.Add(AppHelpers.ToDoubleOrZero(data[i].X));
                transect.Ydata.Add(AppHelpers.ToDoubleOrZero(data[i].Y));
            }

            Changed();
        }

        private PyPair[] getData()
        {
            // Builds the pairs index by index. Edits to the returned array don't reach the
            // transect.
            PyPair[] list = new PyPair[transect.Xdata.Count];

            for (int i = 0; i < transect.Xdata.Count; i++)
            {
                list[i] = new PyPair(transect.Xdata[i], transect.Ydata[i]);
            }

            return list;
        }

        public void add_data(object station, object elevation)
        {
            PyValidate.CheckNumber(station);
            PyValidate.CheckNumber(elevation);


            double x = AppHelpers.ToDoubleOrZero(station);
            double y = AppHelpers.ToDoubleOrZero(elevation);
            // Appends when the list is empty or the station lies beyond the last one.
            if (transect.Xdata.Count == 0 || x > transect.Xdata[transect.Xdata.Count - 1])
            {
                transect.Xdata.Add(x);
                transect.Ydata.Add(y);
            }
            else
            {
                // A station at or before the first one goes to the front, ahead of any equal
                // station.
                if (x <= transect.Xdata[0])
                {
                    transect.Xdata.Insert(0, x);
                    transect.Ydata.Insert(0, y);

                    Changed();
                    return;
                }

                // Finds the first j with Xdata[j-1] < x <= Xdata[j]. With stations 0, 10, 20, x =
                // 15 stops at j = 2 and gives 0, 10, 15, 20. x = 10 stops at j = 1, placing the
                // new point before the old 10.
                int j = 1;

                while (j < transect.Xdata.Count && (x <= transect.Xdata[j - 1] || x > transect.Xdata[j]))
                {
                    j++;
                }
                if (j < transect.Xdata.Count)
                {
                    transect.Xdata.Insert(j, x);
                    transect.Ydata.Insert(j, y);
                }
                else
                {
                    // Reachable only when the stored stations are not ascending. Then nothing is
                    // added and Changed isn't called.
                    return;
                }
            }

            Changed();
        }

        public void delete_data(object station, object elevation)
        {
            PyValidate.CheckNumber(station);
            PyValidate.CheckNumber(elevation);

            double num = AppHelpers.ToDoubleOrZero(station);
            double num2 = AppHelpers.ToDoubleOrZero(elevation);
            int num3 = 0;

            // Finds the first point whose station and elevation both exactly equal the arguments
            // as doubles; only that one point is removed.
            while (num3 < transect.Xdata.Count && (num != transect.Xdata[num3] || num2 != transect.Ydata[num3]))
            {
                num3++;
            }

            if (num3 == transect.Xdata.Count)
            {
                // With no match, nothing is removed and Changed is not called.
                return;
            }

            transect.Xdata.RemoveAt(num3);
            transect.Ydata.RemoveAt(num3);

            Changed();
        }

    }
}
