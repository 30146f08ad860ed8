/*
 * Pairs one update with the action to take on it and the result of taking it. Lists of these items
 * make up an UpdaterWorkList.
 */
namespace Ixtelin.RzCommon
{
    public enum UpdaterWorkAction
    {
        WA_DoNothing,
        WA_Install,
        WA_Uninstall
    }

    public enum UpdaterWorkResult
    {
        WR_NotRun,
        WR_Installed,
        WR_Failed
    }

    public class UpdaterWorkItem
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to read items back from XML.
        /// </summary>
        public UpdaterWorkItem()
        {
        }

        public UpdaterWorkItem(IxtelinUpdate updateItem, UpdaterWorkAction updateAction)
        {
            UpdateItem = updateItem;
            UpdateAction = updateAction;
        }

        public IxtelinUpdate UpdateItem { get; set; }
        public UpdaterWorkAction UpdateAction { get; set; }
        public UpdaterWorkResult UpdateResult { get; set; }
    }
}
