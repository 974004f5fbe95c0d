using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Utility;

internal class DataSourceManager
{
  private FormMain formMain;
  internal static Dictionary<int, FavoritePage> pageCache;
  private string[] headerNames;
  private int tableIndex;
  private int layerIndex;

  internal DataSourceManager()
  {
    this.formMain = AppContext.MainForm;
  }

  internal void ClearAll()
  {
    this.formMain.ModelBridge.Favorites.Clear();
    if (DataSourceManager.pageCache == null)
      return;
    DataSourceManager.pageCache.Clear();
  }

  internal FavoritePage GetOrAddPage(FavoritePage page)
  {
    if (page == null)
      return (FavoritePage) null;
    FavoritePage existing = this.formMain.ModelBridge.FindFavoriteByTitle(page.Title);
    if (existing != null)
      return existing;
    page.FavoriteId = this.formMain.ModelBridge.NextFavoriteId();
    this.formMain.ModelBridge.AddFavorite(page);
    this.formMain.GIStable.ReloadFavorites();
    return page;
  }

  internal void FillGallery(NGalleryPanel galleryPanel)
  {
    NGalleryItem item = (NGalleryItem) null;
    int width = galleryPanel.Width - 2 - 16 - 2;
    galleryPanel.Items.Clear();
    if (DataSourceManager.pageCache == null)
      return;
    foreach (FavoritePage page in this.formMain.ModelBridge.Favorites.Values)
    {
      if (DataSourceManager.pageCache.ContainsKey(page.FavoriteId))
      {
        item = (NGalleryItem) new TableGalleryItem(false);
        NLabelElement label = item.Label;
        label.Style.FontInfo = new NThemeFontInfo(galleryPanel.Font.Name, (float) galleryPanel.Font.Size, FontStyleEx.Regular);
        this.SetItemImage(item, page);
        label.Text = AppHelpers.TruncateWithEllipsis(page.Title, width, galleryPanel.Font);
        if (label.Text != page.Title)
          label.TooltipText = page.Title;
        LayerGalleryPanel.ConfigureLabel(label);
        label.Animatable = false;
        galleryPanel.Items.Add(item);
      }
    }
  }

  private void SetItemImage(NGalleryItem item, FavoritePage page)
  {
    item.Label.Image = page.CreateSwatchImage();
    item.Label.ImageSize = new Nevron.GraphicsCore.NSize(16f, 16f);
    item.Label.ItemStyle = ItemStyle.ImageOnly;
  }

  internal bool TryRename(FavoritePage page, string previousTitle)
  {
    if (page == null || AppHelpers.EqualsIgnoreCaseTrimmed(page.Title, previousTitle))
      return false;
    FavoritePage duplicate;
    if (this.FindDuplicate(page, out duplicate))
    {
      string message = string.Format(Localizer2.GetLocalizedString("9523"), (object) page.Title) + "\r\n\r\n" + Localizer2.GetLocalizedString("4542");
      if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
      {
        page.Title = previousTitle;
        return false;
      }
      this.MergeDuplicate(page, duplicate);
      return true;
    }
    return false;
  }

  private bool FindDuplicate(FavoritePage page, out FavoritePage duplicate)
  {
    duplicate = (FavoritePage) null;
    using (Dictionary<int, FavoritePage>.ValueCollection.Enumerator enumerator = this.formMain.ModelBridge.Favorites.Values.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        FavoritePage current = enumerator.Current;
        if ((object) current != (object) page && AppHelpers.EqualsIgnoreCaseTrimmed(current.Title, page.Title))
        {
          duplicate = current;
          return true;
        }
      }
    }
    return false;
  }

  private void MergeDuplicate(FavoritePage page, FavoritePage duplicate)
  {
    string[] layerNames = this.formMain.GetLayerNames();
    for (int index = 0; index < layerNames.Length; ++index)
      this.formMain.ModelBridge.PageSlots[index].UnbindPage(page, duplicate);
    if (this.formMain.ModelBridge.Favorites.ContainsKey(duplicate.FavoriteId))
      this.formMain.ModelBridge.Favorites.Remove(duplicate.FavoriteId);
    this.formMain.gclass1_0.RequestRefresh();
  }

  internal void ImportPages(List<FavoritePage> pages)
  {
    bool overwriteAll = false;
    bool skipAll = false;
    int updatedCount = 0;
    int addedCount = 0;
    for (int index = 0; index < pages.Count; ++index)
    {
      FavoritePage imported = pages[index];
      string title = imported.Title;
      FavoritePage existing = this.formMain.ModelBridge.FindFavoriteByTitle(title);
      if (existing != null)
      {
        if (overwriteAll)
        {
          existing.Description = imported.Description;
          existing.Color = imported.Color;
          ++updatedCount;
        }
        else if (!skipAll)
        {
          DlgResult dlgResult = FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("5217"), (object) title), MessageButtons.YesYesAllNoAllNo, MessageBoxIcon.Question);
          if (dlgResult == DlgResult.Yes2All)
            overwriteAll = true;
          else if (dlgResult == DlgResult.No2All)
          {
            skipAll = true;
            continue;
          }
          else if (dlgResult == DlgResult.No)
            continue;
          existing.Description = imported.Description;
          existing.Color = imported.Color;
          ++updatedCount;
        }
      }
      else
      {
        imported.FavoriteId = this.formMain.ModelBridge.NextFavoriteId();
        this.formMain.ModelBridge.AddFavorite(imported);
        ++addedCount;
      }
    }
    if (addedCount <= 0 && updatedCount <= 0)
      return;
    string text = string.Empty;
    if (addedCount > 0)
      text = string.Format(Localizer2.GetLocalizedString("9524"), (object) addedCount);
    if (updatedCount > 0)
    {
      if (text.Length == 0)
        text = string.Format(Localizer2.GetLocalizedString("9525"), (object) updatedCount);
      else
        text = text + "\r\n" + string.Format(Localizer2.GetLocalizedString("9525"), (object) updatedCount);
    }
    FormMessage.ShowTextWithIcon(text, MessageBoxIcon.Asterisk);
    this.formMain.gclass1_0.RequestRefresh();
  }

  internal void SavePages()
  {
    if (this.formMain.ModelBridge.Favorites.Count == 0)
    {
      if (File.Exists(this.GetDefaultsFilePath()))
        File.Delete(this.GetDefaultsFilePath());
      return;
    }
    using (StreamWriter streamWriter = new StreamWriter((Stream) new FileStream(this.GetDefaultsFilePath(), FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding()))
    {
      streamWriter.WriteLine("# PCSWMM default data sources file");
      streamWriter.WriteLine("# Please do not edit");
      this.WritePages(new Action<string>(((TextWriter) streamWriter).WriteLine));
    }
  }

  internal void LoadPagesFrom(string path, Dictionary<int, FavoritePage> pages)
  {
    if (string.IsNullOrEmpty(path) || !File.Exists(path))
      return;
    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
      this.ReadPages((Stream) fileStream, pages);
  }

  internal void ReadPages(Stream stream, Dictionary<int, FavoritePage> pages)
  {
    if (stream == null)
      return;
    bool inSection = false;
    using (StreamReader streamReader = new StreamReader(stream, AppHelpers.DefaultEncoding()))
    {
      while (!streamReader.EndOfStream)
      {
        string line = streamReader.ReadLine();
        if (!string.IsNullOrEmpty(line))
        {
          if (line.StartsWith("[") && inSection)
            break;
          if (line.StartsWith("[DS_Tables]"))
            inSection = true;
          else if (inSection)
          {
            FavoritePage page = FavoritePage.ParseLine(line);
            if (page != null && !pages.ContainsKey(page.FavoriteId))
              pages.Add(page.FavoriteId, page);
          }
        }
      }
    }
  }

  private string GetDefaultsFilePath()
  {
    return AppHelpers.GetAppDataDirectory() + "default data sources.ini";
  }

  internal void ReloadPages()
  {
    string path = this.GetDefaultsFilePath();
    this.formMain.ModelBridge.Favorites.Clear();
    this.LoadPagesFrom(path, this.formMain.ModelBridge.Favorites);
  }

  internal void ResetSelection()
  {
    this.headerNames = (string[]) null;
    this.tableIndex = -1;
    this.layerIndex = -1;
    this.formMain.ModelBridge.ReloadPages();
  }

  internal void SelectRow(int table, string[] headers)
  {
    this.tableIndex = table;
    if (table == 52)
      return;
    this.layerIndex = TableNames.GetLastGroup();
    this.headerNames = headers;
    this.ValidateHeaders();
  }

  private void ValidateHeaders()
  {
    for (int index = 1; index < this.headerNames.Length; ++index)
    {
      if (!this.formMain.ModelBridge.PageSlots[this.layerIndex].HasField(this.headerNames[index]))
        this.headerNames[index] = (string) null;
    }
  }

  internal void ApplyRowValues(string[] values)
  {
    if (values == null || values.Length < 2)
      return;
    if (this.tableIndex == 52)
    {
      this.AddPageFromFields(values);
    }
    else
    {
      if (!this.formMain.IsValidLayerType(this.layerIndex))
        return;
      for (int index = 1; index < values.Length; ++index)
      {
        FavoritePage page;
        if (this.headerNames[index] != null && this.TryGetPage(values[index], out page))
          this.formMain.ModelBridge.PageSlots[this.layerIndex].BindPage(this.headerNames[index], values[0], page);
      }
    }
  }

  private bool TryGetPage(string value, out FavoritePage page)
  {
    page = (FavoritePage) null;
    int result;
    if (!AppHelpers.TryToInt(value, out result) || !this.formMain.ModelBridge.Favorites.ContainsKey(result))
      return false;
    this.formMain.ModelBridge.Favorites.TryGetValue(result, out page);
    return page != null;
  }

  private void AddPageFromFields(string[] fields)
  {
    FavoritePage page = FavoritePage.FromFields(fields);
    this.formMain.ModelBridge.AddFavorite(page);
  }

  internal void ExportToText(ProjectFile project)
  {
    if (this.formMain.ModelBridge.Favorites.Count == 0 || project == null)
      return;
    string[] layerNames = this.formMain.GetLayerNames();
    StringBuilder builder = new StringBuilder();
    this.WritePages(line => builder.AppendLine(line));
    for (int index = 0; index < layerNames.Length; ++index)
      this.formMain.ModelBridge.PageSlots[index].WriteTable(builder);
    project.SaveSecondTextRecord(builder);
  }

  private void WritePages(Action<string> writeLine)
  {
    if (this.formMain.ModelBridge.Favorites.Count == 0)
      return;
    writeLine("[DS_Tables]");
    foreach (FavoritePage page in this.formMain.ModelBridge.Favorites.Values)
      writeLine(page.ToRecord2());
    writeLine("");
  }
}
