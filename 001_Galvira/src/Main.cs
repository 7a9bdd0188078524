using System.IO;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BluetoothHHD;
using Galvira.FinModel;
using Galvira.Printing;
using Galvira.SubFileSystem;

namespace Galvira
{
  internal static class Main
  {
    private static Model g_aModel = null;
    public static Model Model { get { return g_aModel; } }

    #region Open/create/close the model from/in a SubFileSystem folder

    // Create a new model (the glue has made it on the new wallet file)
    internal static void CreateModel(Model aModel)
    {
      // The new model is published before the categories are imported, because the import writes
      // into Model.Categories through this field.
      g_aModel = aModel;

      // Every newly created store is seeded with the standard category tree from the app asset;
      // opening an existing store skips this.
      using (Stream aTreStream = App.Singleton.OpenAsset("Standard.tre"))
      {
        ImportExportTabCategories aImporter = new ImportExportTabCategories();
        aImporter.ImportCategories(aTreStream, Model.Categories);
      }
    }

    // Load an existing SubFile containing the model (the glue has made it on the wallet file)
    internal static void OpenModel(Model aModel)
    {
      g_aModel = aModel;
    }

    // Closes the current model
    internal static void CloseModel(SubFile aSubFile, bool fExpunge)
    {
      // Closes and removes from memory, when it is the model on this file (the background
      // refresh closes other wallets while the app may show one).
      if (Model != null && Model.WalletFile == aSubFile)
      {
        Model.Close(fExpunge);
        g_aModel = null;
      }
    }
    #endregion
  }
}
