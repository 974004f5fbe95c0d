/// <summary>
/// Abstract named edit that subclasses apply and query for pending changes.
/// </summary>
public abstract class EditOperation
{
   private string name;

   public abstract bool Apply();

   public abstract bool HasChanges();

   public string GetName()
   {
      return this.name;
   }

   public void SetName(string value)
   {
      this.name = value;
   }
}
