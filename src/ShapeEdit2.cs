/*
 * Collects pending values for one field of one vector layer, keyed by shape uid, and writes them
 * when applied. AddValue queues values, and Apply then looks up the layer by name in the main
 * viewer and sets each shape's field through the main form.
 */
using System;
using System.Collections.Generic;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

public class ShapeEdit2 : EditOperation
{
   private Dictionary<long, object> values;
   private string fieldName;
   private string layerName;
   private List<TField> fields;

   internal string GetFieldName()
   {
      return fieldName;
   }

   private void SetFieldName(string value)
   {
      fieldName = value;
   }

   internal string GetLayerName()
   {
      return layerName;
   }

   private void SetLayerName(string value)
   {
      layerName = value;
   }

   internal ShapeEdit2(string layerName, string fieldName, List<TField> fields)
   {
      SetLayerName(layerName);
      SetFieldName(fieldName);
      this.fields = fields;
      // Starts empty, so HasChanges is false until AddValue is called.
      values = new Dictionary<long, object>();
   }

   public override bool Apply()
   {
      FormMain formMain = AppContext.MainForm;
      TGIS_LayerVector layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(GetLayerName());
      foreach (KeyValuePair<long, object> item in values)
      {
         TGIS_Shape shape = layer.GetShape(item.Key);
         shape = shape.MakeEditable();
         formMain.SetShapeAttribute(shape, GetFieldName(), item.Value, true, fields, false);
      }
      return true;
   }

   public override bool HasChanges()
   {
      return values != null && values.Count > 0;
   }

   internal void AddValue(long uid, object value)
   {
      // Dictionary.Add throws ArgumentException if the same uid is queued twice.
      values.Add(uid, value);
   }
}
