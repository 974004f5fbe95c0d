/*
 * Exposes a unit hydrograph to scripts as thirteen month objects: AllMonths at index 0 and Jan to
 * Dec at 1 to 12. Each month holds three term objects for indexes 0, 1 and 2. Every term object
 * reads and writes one [month, parameter, term] cell of the THydrograph's Params and InitAbs
 * arrays. It stores the text returned by PyValidate.CheckNumber and then calls Changed on the
 * owning wrapper, whose override marks the hydrograph changed before the base handling runs.
 */
namespace PCSWMM.Scripts
{
    public class PyUnitHydrograph : PyNonVisualObject
    {
        internal THydrograph Hydrograph { get; private set; }

        internal override void SetObject(TObject tobject, TBaseProject project)
        {
            // Hydrograph must be set before the month objects are built, because each term
            // captures it in its constructor. A later SetObject builds new months, and month
            // objects already held by a script keep the old hydrograph.
            Hydrograph = tobject as THydrograph;
            AllMonths = new PyUHMonth(this, 0);
            Jan = new PyUHMonth(this, 1);
            Feb = new PyUHMonth(this, 2);
            Mar = new PyUHMonth(this, 3);
            Apr = new PyUHMonth(this, 4);
            May = new PyUHMonth(this, 5);
            Jun = new PyUHMonth(this, 6);
            Jul = new PyUHMonth(this, 7);
            Aug = new PyUHMonth(this, 8);
            Sep = new PyUHMonth(this, 9);
            Oct = new PyUHMonth(this, 10);
            Nov = new PyUHMonth(this, 11);
            Dec = new PyUHMonth(this, 12);
            base.SetObject(tobject, project);
        }

        public PyUHMonth AllMonths { get; private set; }

        public PyUHMonth Jan { get; private set; }

        public PyUHMonth Feb { get; private set; }

        public PyUHMonth Mar { get; private set; }

        public PyUHMonth Apr { get; private set; }

        public PyUHMonth May { get; private set; }

        public PyUHMonth Jun { get; private set; }

        public PyUHMonth Jul { get; private set; }

        public PyUHMonth Aug { get; private set; }

        public PyUHMonth Sep { get; private set; }

        public PyUHMonth Oct { get; private set; }

        public PyUHMonth Nov { get; private set; }

        public PyUHMonth Dec { get; private set; }

        public string Raingage
        {
            get
            {
                return Hydrograph.Raingage;
            }
            set
            {
                // The name is checked before anything is written.
                PyValidate.CheckName(value);

                Hydrograph.Raingage = value;
                Changed();
            }
        }

    
        internal override void Changed()
        {
            // The null-conditional lets a wrapper with no hydrograph still run the base Changed.
            Hydrograph?.MarkChanged();
            base.Changed();
        }

    }

    public class PyUHMonth
    {
        public readonly PyUHTerm ShortTerm;

        public readonly PyUHTerm MediumTerm;

        public readonly PyUHTerm LongTerm;


        /// <summary>
        /// Terms 0, 1 and 2 become ShortTerm, MediumTerm and LongTerm.
        /// </summary>
        internal PyUHMonth(PyUnitHydrograph objHydrograph, int month)
        {
            ShortTerm = new PyUHTerm(objHydrograph, month, 0);
            MediumTerm = new PyUHTerm(objHydrograph, month, 1);
            LongTerm = new PyUHTerm(objHydrograph, month, 2);
        }

    }

    public class PyUHTerm
    {
        /// <summary>
        /// Typed as the base class, but Changed still dispatches to the PyUnitHydrograph override.
        /// </summary>
        private PyNonVisualObject objHydrograph;

        private THydrograph hydrograph;

        private int month;

        private int term;

        internal PyUHTerm(PyUnitHydrograph objHydrograph, int month, int term)
        {
            this.objHydrograph = objHydrograph;
            hydrograph = objHydrograph.Hydrograph;
            this.month = month;
            this.term = term;
        }

        public object R
        {
            get
            {
                // R, T and K are parameters 0, 1 and 2 of Params. For example, Jan.MediumTerm.K
                // reads Params[1, 2, 1]. Unparsable text reads as 0.
                return AppHelpers.ParseDoubleOrZero(hydrograph.Params[month, 0, term]);
            }

            set
            {
                setParam(0, value);
            }
        }

        public object T
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(hydrograph.Params[month, 1, term]);
            }
            set
            {
                setParam(1, value);
            }
        }

        public object K
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(hydrograph.Params[month, 2, term]);
            }
            set
            {
                setParam(2, value);
            }
        }


        public object MaxDepth
        {
            get
            {
                // MaxDepth, RecoveryRate and StartingDepth are parameters 0, 1 and 2 of InitAbs,
                // addressed the same way as Params.
                return AppHelpers.ParseDoubleOrZero(hydrograph.InitAbs[month, 0, term]);
            }

            set
            {
                setInitAbs(0, value);
            }
        }


        public object RecoveryRate
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(hydrograph.InitAbs[month, 1, term]);
            }

            set
            {
                setInitAbs(1, value);
            }
        }


        public object StartingDepth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(hydrograph.InitAbs[month, 2, term]);
            }

            set
            {
                setInitAbs(2, value);
            }
        }

        private void setInitAbs(int attr_Index, object value)
        {
            // The cell receives CheckNumber's returned text. Changed follows every write, even
            // when the value is unchanged.
            hydrograph.InitAbs[month, attr_Index, term] = PyValidate.CheckNumber(value);
            objHydrograph.Changed();
        }
        private void setParam(int attr_Index, object value)
        {
            hydrograph.Params[month, attr_Index, term] = PyValidate.CheckNumber(value);
            objHydrograph.Changed();
        }
    }
}
