using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtelin.Emily.Common;
using Ixtelin.RzCommon;

namespace Ixtelin.AIOInstallManager
{
    /// <summary>
    /// The install list of a bundle: the work items of its manifest that have something to do, in
    /// installation order, and the progress through them.
    /// </summary>
    public class AIOUpdates
    {
        public class AIOUpdate
        {
            public AIOUpdate(UpdaterWorkItem workItem)
            {
                WorkItem = workItem;
            }

            public UpdaterWorkItem WorkItem { get; private set; }
        }

        public UpdaterWorkList masterWorkList;
        readonly ILogger _logger;
        readonly List<AIOUpdate> items;
        readonly long totalSize;
        int completedCount;

        /// <summary>
        /// A null logger means the class's own.
        /// </summary>
        public AIOUpdates(UpdaterWorkList workList, string baseFolder, ILogger logger)
        {
            masterWorkList = workList;
            _logger = logger ?? new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // OrderBy is a stable sort, so items of equal priority keep the manifest's order.
            items = workList.WorkList
                .Where(workItem => workItem.UpdateAction != UpdaterWorkAction.WA_DoNothing)
                .OrderBy(workItem => workItem.UpdateItem.InstallationPriority)
                .Select(workItem => new AIOUpdate(workItem))
                .ToList();
            totalSize = items.Sum(item => item.WorkItem.UpdateItem.FileSize);
        }

        public List<AIOUpdate> Items
        {
            get
            {
                return items;
            }
        }

        public bool AdminRequired
        {
            get
            {
                return items.Any(item => item.WorkItem.UpdateItem.AdminPrivilegeRequired);
            }
        }

        /// <summary>
        /// Bytes of the items' FileSize counted so far.
        /// </summary>
        public long RunningCount { get; set; }

        public int RunningPercent
        {
            get
            {
                return (totalSize == 0) ? 100 : (int)(RunningCount * 100 / totalSize);
            }
        }

        public void CompleteItem(UpdaterWorkItem workItem)
        {
            completedCount++;
        }

        public void InstallationCompleted()
        {
            masterWorkList.UpdatesRequired = items.Count;
            masterWorkList.UpdatesCompleted = completedCount;
            masterWorkList.UpdateResult = (completedCount == items.Count) ? UpdaterOverallResult.UR_Success : UpdaterOverallResult.UR_Failed;
            _logger.Debug("{0}: {1} of {2} updates completed", MethodBase.GetCurrentMethod().Name, completedCount, items.Count);
        }
    }
}
