/*
 * Wraps a non-visual project object and its owning project for scripts, keeping attribute values
 * as strings in the object's Data array by slot index. Each setter helper validates through
 * PyValidate, writes the slot and calls Changed, which refreshes the main form status only when
 * the owning project is the active one. Renaming goes through the project's own validation and
 * rename calls.
 */
using System;
using TatukGIS.NDK;
using PCSWMM;
using System.Windows.Forms;

namespace PCSWMM.Scripts
{
    public class PyNonVisualObject
    {
        private TObject theObject;
        private TBaseProject project;

        internal TObject Object
        {
            get
            {
                return theObject;
            }
        }

        #region internal

        /// <summary>
        /// False when no project is attached, when no main form exists, or when the project is not
        /// the active one.
        /// </summary>
        internal bool IsCurrentProject 
        {
            get
            {
                if (null == project) return false;

                return project == AppContext.MainForm?.GetActiveProject();
            }
        }

        internal TBaseProject Project
        {
            get
            {
                return project;
            }
        }

        #endregion


        public string Name
        {
            get
            {
                return Object?.ID;
            }
            // CheckName runs first, then the project-level rename; Changed runs even when the
            // project declines the rename without giving a message.
            set
            {
                PyValidate.CheckName(value);
                setName(value);
                Changed();
            }
        }
        /// <summary>
        /// Any error message from ValidateRename throws, whatever ok is, and ok false with no
        /// message leaves the name unchanged. For the active project, the shape's Name field is
        /// also updated when the object is an entity.
        /// </summary>
        void setName(string newName)
        {
            string oldName = theObject.ID;
            string errMsg;
            bool ok = project.ValidateRename(theObject.ObjType, oldName, newName, out errMsg);
            if (!string.IsNullOrEmpty(errMsg))
            {
                throw new Exception(errMsg);
            }
            else if (ok)
            {
                project.RenameObject(theObject.ObjType, oldName, newName);
                if (IsCurrentProject)
                {
                    TEntity ent = theObject as TEntity;
                    if (ent != null)
                    {
                        PyValidate.SetField(ent.GetShape(), "Name", newName);
                    }
                }
            }

        }
        #region Construtions

        /// <summary>
        /// Attaches through the virtual SetObject, so a derived override runs from here as well.
        /// </summary>
        public PyNonVisualObject(TObject obj, TBaseProject project)
        {
            this.SetObject(obj, project);
        }
        public PyNonVisualObject()
        {
        }
        #endregion

        #region Internal
        internal virtual void SetObject(TObject obj, TBaseProject project)
        {
            theObject = obj;
            this.project = project;
        }
        internal virtual void Changed()
        {
            if (IsCurrentProject)
            {
                AppContext.MainForm?.RefreshStatusSafe(true);
            }
        }
        /// <summary>
        /// Returns Name, so the result is null when no object is attached.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        internal void SetProp(int attr_Index, string value)
        {
            theObject.Data[attr_Index] = value;
            Changed();
        }
        internal void SetNameProp(int attr_Index, string value)
        {
            PyValidate.CheckName(value);
            theObject.Data[attr_Index] = value;
            Changed();
        }
        /// <summary>
        /// Stores the value's ToString() text once CheckNumber accepts it.
        /// </summary>
        internal void SetVauleProp(int attr_Index, object value)
        {
            PyValidate.CheckNumber(value);
            theObject.Data[attr_Index] = value.ToString();
            Changed();
        }
        internal void SetIntegerProp(int attr_Index, object value)
        {
            PyValidate.CheckInteger(value);
            theObject.Data[attr_Index] = value.ToString();
            Changed();
        }
        internal void SetListProp(int attr_Index, string[] list, string value)
        {
            // The stored text is what CheckList returns, not necessarily value itself.
            theObject.Data[attr_Index] = PyValidate.CheckList(list, value, null);
            Changed();
        }
        internal void SetFractionProp(int attr_Index, object value)
        {
            PyValidate.Check1(value);
            theObject.Data[attr_Index] = value.ToString();
            Changed();
        }
        #endregion
    }
}
