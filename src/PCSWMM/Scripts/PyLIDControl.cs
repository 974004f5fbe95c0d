/*
 * Exposes low impact development controls to scripts as typed wrappers over one LidSection.TLID,
 * whose layer arrays hold each parameter as text. PyLIDControl owns the TLID and SetValue, which
 * validates a number, stores it in an array slot and marks the control changed. The layer classes
 * keep the same TLID and write back through the owning control's SetValue, so their edits land
 * directly in the control's arrays. Each concrete control exposes only the layer objects and extra
 * properties its type uses, and subclasses of PyLIDControlSupportRemovals add per-pollutant drain
 * removals.
 */
using System;

namespace PCSWMM.Scripts
{
    public class PyLIDControl : PyNonVisualObject
    {
        /// <summary>
        /// Shared by reference with every layer object built from this control.
        /// </summary>
        internal LidSection.TLID TheLID;

        public string Type
        {
            get { return TheLID.GetTypeName(); }
        }

        internal PyLIDControl(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            TheLID = LID;
        }

        public override string ToString()
        {
            // Formatted as "name, type".
            return Name + ", " + Type;
        }

        /// <summary>
        /// data is passed by ref so callers can hand in a TLID array field directly. CheckNumber
        /// runs before the store, so invalid input throws with nothing changed. An index outside
        /// the array throws before Changed() runs.
        /// </summary>
        internal void SetValue(ref string[] data, int attr_Index, object value)
        {
            data[attr_Index] = PyValidate.CheckNumber(value);
            Changed();
        }
    }

    public class PyLIDControlSupportRemovals : PyLIDControl
    {
        /// <summary>
        /// Indexed by pollutant name: reads call getRemoval and writes call setRemoval.
        /// </summary>
        public IndexProperty<string, object> DrainRemovals;

        internal PyLIDControlSupportRemovals(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            DrainRemovals = new IndexProperty<string, object>(getRemoval, setRemoval);
        }

        private object getRemoval(string pollutant)
        {
            // A pollutant with no entry reads as 0 and is not added to the dictionary.
            float result = 0;
            if (TheLID.DrainRemovals.ContainsKey(pollutant))
            {
                TheLID.DrainRemovals.TryGetValue(pollutant, out result);
            }

            return result;
        }

        /// <summary>
        /// Adds the pollutant or overwrites it. Values that do not convert are stored as 0, and the
        /// control is marked changed.
        /// </summary>
        private void setRemoval(string pollutant, object removal)
        {
            // Validation runs first, so bad input throws before the dictionary is touched.
            PyValidate.CheckNumber(removal);
            float value = AppHelpers.ToFloatOrZero(removal);

            if (TheLID.DrainRemovals.ContainsKey(pollutant))
            {
                TheLID.DrainRemovals[pollutant] = value;
            }
            else
            {
                TheLID.DrainRemovals.Add(pollutant, value);
            }

            Changed();
        }
    }

    /// <summary>
    /// Bio-retention cell with surface, soil, storage and drain layers, all bound to this control's
    /// TLID.
    /// </summary>
    public class PyBioRetentionCell : PyLIDControlSupportRemovals
    {
        public readonly PyLIDSurfaceLayer Surface;
        public readonly PyLIDSoilLayer Soil;
        public readonly PyLIDStorageLayer Storage;
        public readonly PyLIDDrainLayer Drain;

        internal PyBioRetentionCell(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
            Soil = new PyLIDSoilLayer(this);
            Storage = new PyLIDStorageLayer(this);
            Drain = new PyLIDDrainLayer(this);
        }
    }

    /// <summary>
    /// Infiltration trench with surface, storage and drain layers; it has no soil layer object.
    /// </summary>
    public class PyInfiltrationTrench : PyLIDControlSupportRemovals
    {
        public readonly PyLIDSurfaceLayer Surface;
        public readonly PyLIDStorageLayer Storage;
        public readonly PyLIDDrainLayer Drain;

        internal PyInfiltrationTrench(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
            Storage = new PyLIDStorageLayer(this);
            Drain = new PyLIDDrainLayer(this);
        }
    }

    /// <summary>
    /// Permeable pavement: the only control here that exposes a pavement layer.
    /// </summary>
    public class PyPermeablePavement : PyLIDControlSupportRemovals
    {
        public readonly PyLIDSurfaceLayer Surface;
        public readonly PyLIDPavementLayer Pavement;
        public readonly PyLIDSoilLayer Soil;
        public readonly PyLIDStorageLayer Storage;
        public readonly PyLIDDrainLayer Drain;

        internal PyPermeablePavement(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
            Pavement = new PyLIDPavementLayer(this);
            Soil = new PyLIDSoilLayer(this);
            Storage = new PyLIDStorageLayer(this);
            Drain = new PyLIDDrainLayer(this);
        }
    }

    /// <summary>
    /// Rain barrel with no storage layer object. Its barrel height lives in StorageLayer[0], and
    /// its delay lives in DrainLayer[3], the one drain slot PyLIDDrainLayer does not expose.
    /// </summary>
    public class PyRainBarrel : PyLIDControlSupportRemovals
    {
        public readonly PyLIDDrainLayer Drain;

        internal PyRainBarrel(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Drain = new PyLIDDrainLayer(this);
        }

        public object BarrelHeight
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.StorageLayer[0]); }
            set { this.SetValue(ref TheLID.StorageLayer, 0, value); }
        }

        public object Delay
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[3]); }
            set { this.SetValue(ref TheLID.DrainLayer, 3, value); }
        }

        public bool Covered
        {
            get
            {
                // The version check only runs when the wrapped project is the current one.
                // Controls of other projects read and write Covered without it.
                if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                {
                    throw new Exception("PyRainBarrel.Covered only applies to SWMM5.2.1 or later.");
                }

                return TheLID.Covered;
            }
            set
            {
                if (IsCurrentProject && !AppContext.MainForm.IsSwmmVersionAtLeast())
                {
                    throw new Exception("PyRainBarrel.Covered only applies to SWMM5.2.1 or later.");
                }

                TheLID.Covered = value;
                Changed();
            }
        }
    }

    /// <summary>
    /// Derives directly from PyLIDControl, so it has no drain removals. SwaleSideSlope is
    /// SurfaceLayer[4], one past the slots the surface layer object exposes.
    /// </summary>
    public class PyVegetativeSwale : PyLIDControl
    {
        public readonly PyLIDSurfaceLayer Surface;

        internal PyVegetativeSwale(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
        }

        public object SwaleSideSlope
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[4]); }
            set { this.SetValue(ref TheLID.SurfaceLayer, 4, value); }
        }
    }

    /// <summary>
    /// Rain garden without drain removals. Its Storage object throws for every property except
    /// SeepageRate.
    /// </summary>
    public class PyRainGarden : PyLIDControl
    {
        public readonly PyLIDSurfaceLayer Surface;
        public readonly PyLIDSoilLayer Soil;
        public readonly PyLIDStorageLayer Storage;

        internal PyRainGarden(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
            Soil = new PyLIDSoilLayer(this);
            Storage = new PyLIDStorageLayer(this);
        }
    }

    /// <summary>
    /// Green roof: it has a drain mat layer in place of a drain layer, and no drain removals.
    /// </summary>
    public class PyGreenRoof : PyLIDControl
    {
        public readonly PyLIDSurfaceLayer Surface;
        public readonly PyLIDSoilLayer Soil;
        public readonly PyLIDStorageLayer Storage;
        public readonly PyLIDDrainMatLayer DrainMat;

        internal PyGreenRoof(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
            Soil = new PyLIDSoilLayer(this);
            Storage = new PyLIDStorageLayer(this);
            DrainMat = new PyLIDDrainMatLayer(this);
        }
    }

    /// <summary>
    /// StorageDepth uses SurfaceLayer[0], the slot Surface.BermHeight refuses for this type.
    /// FlowCapacity uses DrainLayer[0], the same slot a drain layer calls Coeff.
    /// </summary>
    public class PyRooftopDisconneciton : PyLIDControl
    {
        public readonly PyLIDSurfaceLayer Surface;

        internal PyRooftopDisconneciton(LidSection.TLID LID, TBaseProject project) : base(LID, project)
        {
            Surface = new PyLIDSurfaceLayer(this);
        }

        public object StorageDepth
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[0]); }
            set { this.SetValue(ref TheLID.SurfaceLayer, 0, value); }
        }

        public object FlowCapacity
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[0]); }
            set { this.SetValue(ref TheLID.DrainLayer, 0, value); }
        }
    }

    /// <summary>
    /// Surface layer view over SurfaceLayer slots 0 to 3. Writes go through the owning control's
    /// SetValue so Changed() is raised on that control.
    /// </summary>
    public class PyLIDSurfaceLayer
    {
        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDSurfaceLayer(PyLIDControl LID)
        {
            objLID = LID;
            TheLID = LID.TheLID;
        }
        public object BermHeight
        {
            get
            {
                checkRooftopDisconnection();
                return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[0]);
            }
            set
            {
                checkRooftopDisconnection();
                objLID.SetValue(ref TheLID.SurfaceLayer, 0, value);
            }
        }
        private void checkRooftopDisconnection()
        {
            // Process type 7 is the one the message names Rooftop Disconnection. That type reaches
            // slot 0 through PyRooftopDisconneciton.StorageDepth instead.
            if (TheLID.ProcessType == 7)
            {
                throw new Exception("This property does not apply to Rooftop Disconnection: Surface.BermHeight");
            }
        }

        public object VegetationVolFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[1]); }
            set { objLID.SetValue(ref TheLID.SurfaceLayer, 1, value); }
        }

        public object Roughness
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[2]); }
            set { objLID.SetValue(ref TheLID.SurfaceLayer, 2, value); }
        }

        public object Slope
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SurfaceLayer[3]); }
            set { objLID.SetValue(ref TheLID.SurfaceLayer, 3, value); }
        }
    }

    /// <summary>
    /// Pavement layer view over PavementLayer slots 0 to 6, with no type checks.
    /// </summary>
    public class PyLIDPavementLayer
    {
        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDPavementLayer(PyLIDControl LID)
        {
            objLID = LID;
            TheLID = LID.TheLID;
        }

        public object Thickness
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[0]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 0, value); }
        }

        public object VoidRatio
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[1]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 1, value); }
        }

        public object ImpervSurface
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[2]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 2, value); }
        }

        public object Permeability
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[3]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 3, value); }
        }

        public object ClogFactor
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[4]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 4, value); }
        }

        public object RegenerationInterval
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[5]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 5, value); }
        }

        public object RegenerationFrac
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.PavementLayer[6]); }
            set { objLID.SetValue(ref TheLID.PavementLayer, 6, value); }
        }
    }

    /// <summary>
    /// Soil layer view over SoilLayer slots 0 to 6, with no type checks.
    /// </summary>
    public class PyLIDSoilLayer
    {
        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDSoilLayer(PyLIDControl LID)
        {
            objLID = LID;
            TheLID = LID.TheLID;
        }

        public object Thickness
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[0]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 0, value); }
        }

        public object Porosity
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[1]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 1, value); }
        }

        public object FieldCapacity
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[2]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 2, value); }
        }

        public object WiltingPoint
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[3]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 3, value); }
        }

        public object Conductivity
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[4]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 4, value); }
        }

        public object ConductivitySlope
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[5]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 5, value); }
        }

        public object SuctionHead
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.SoilLayer[6]); }
            set { objLID.SetValue(ref TheLID.SoilLayer, 6, value); }
        }
    }

    /// <summary>
    /// Storage layer view over StorageLayer slots 0 to 3. Only SeepageRate (slot 2) skips the rain
    /// garden check.
    /// </summary>
    public class PyLIDStorageLayer
    {

        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDStorageLayer(PyLIDControl LID)
        {
            objLID = LID;
            TheLID = LID.TheLID;
        }

        public object Thickness
        {
            get
            {
                checkRainGarden("Thickness");
                return AppHelpers.ParseDoubleOrZero(TheLID.StorageLayer[0]);
            }
            set
            {
                checkRainGarden("Thickness");
                objLID.SetValue(ref TheLID.StorageLayer, 0, value);
            }
        }

        public object VoidRatio
        {
            get
            {
                checkRainGarden("VoidRatio");
                return AppHelpers.ParseDoubleOrZero(TheLID.StorageLayer[1]);
            }
            set
            {
                checkRainGarden("VoidRatio");
                objLID.SetValue(ref TheLID.StorageLayer, 1, value);
            }
        }

        public object SeepageRate
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.StorageLayer[2]); }
            set { objLID.SetValue(ref TheLID.StorageLayer, 2, value); }
        }

        public object ClogFactor
        {
            get
            {
                checkRainGarden("ClogFactor");
                return AppHelpers.ParseDoubleOrZero(TheLID.StorageLayer[3]);
            }
            set
            {
                checkRainGarden("ClogFactor");
                objLID.SetValue(ref TheLID.StorageLayer, 3, value);
            }
        }

        private void checkRainGarden(string prop)
        {
            // Checked on both get and set, so a control of process type 5 cannot even read
            // Thickness, VoidRatio or ClogFactor through this object.
            if (TheLID.ProcessType == 5)
            {
                throw new Exception("This property does not apply to Rain Garden: Storage." + prop);
            }
        }

    }

    /// <summary>
    /// Drain layer view over DrainLayer slots 0, 1, 2, 4, 5 and 6. Slot 3 is only reached through
    /// PyRainBarrel.Delay.
    /// </summary>
    public class PyLIDDrainLayer
    {
        PyLIDControl objLID;
        LidSection.TLID TheLID;

        internal PyLIDDrainLayer(PyLIDControl LID)
        {
            objLID = LID;
            TheLID = LID.TheLID;
        }

        public object Coeff
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[0]); }
            set { objLID.SetValue(ref TheLID.DrainLayer, 0, value); }
        }

        public object Exp
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[1]); }
            set { objLID.SetValue(ref TheLID.DrainLayer, 1, value); }
        }

        public object OffsetHeight
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[2]); }
            set { objLID.SetValue(ref TheLID.DrainLayer, 2, value); }
        }

        public object OpenLevel
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[4]); }
            set { objLID.SetValue(ref TheLID.DrainLayer, 4, value); }
        }

        public object ClosedLevel
        {
            get { return AppHelpers.ParseDoubleOrZero(TheLID.DrainLayer[5]); }
            set { objLID.SetValue(ref TheLID.DrainLayer, 5, value); }
        }

        public string ControlCurve
        {
            get { return TheLID.DrainLayer[6]; }
            set
            {
                // The curve is a name, not a number, so it bypasses SetValue: it is checked with
                // CheckName, stored as given, and Changed() is called directly.
                PyValidate.CheckName(value);
                TheLID.DrainLayer[6] = value;
                objLID.Changed();
            }
        }
    }
}
