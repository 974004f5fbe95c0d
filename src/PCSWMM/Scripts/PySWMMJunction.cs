/*
 * Exposes four numeric junction attributes of a wrapped node to scripts, each bound to a fixed
 * Data slot from 8 to 11; getters convert the slot with AppHelpers.ToNumberObject, and setters
 * pass the junction field list and the same index to the inherited SetValueField.
 */
namespace PCSWMM.Scripts
{
    public class PySWMMJunction : PyNode
    {
        /// <summary>
        /// Getter and setter must keep the same index, or reads and writes would address different
        /// slots.
        /// </summary>
        public object Depth
        {
            get
            {
                return AppHelpers.ToNumberObject(TheNode.Data[8]);
            }
            set
            {
                SetValueField(FieldCatalog.JunctionFields(), 8, value);
            }
        }

        public object InitialDepth
        {
            get
            {
                return AppHelpers.ToNumberObject(TheNode.Data[9]);
            }
            set
            {
                SetValueField(FieldCatalog.JunctionFields(), 9, value);
            }
        }

        public object SurchargeDepth
        {
            get
            {
                return AppHelpers.ToNumberObject(TheNode.Data[10]);
            }
            set
            {
                SetValueField(FieldCatalog.JunctionFields(), 10, value);
            }
        }

        public object PondedArea
        {
            get
            {
                return AppHelpers.ToNumberObject(TheNode.Data[11]);
            }
            set
            {
                SetValueField(FieldCatalog.JunctionFields(), 11, value);
            }
        }

        /// <summary>
        /// Internal, so scripts cannot construct junctions themselves; node and project go straight
        /// to PyNode.
        /// </summary>
        internal PySWMMJunction(TNode node, TBaseProject project) : base(node, project)
        {
        }
    }
}
