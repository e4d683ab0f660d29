/*
 * Loads a person's profile by parsing eight member collections keyed by the person's id, then the
 * person itself. FBCache.BlockNextCache is set to true before each of the nine Parse calls.
 * ParsedPersion returns the same FBPerson passed to the constructor.
 */
using System.Windows.Forms;

namespace XFItemControls.XFPanels.XFPanelItems {
    using FBEntities.FBObjects.User;
    using FBEntities;
    using XFControls.XFPanels.XFPanelItems;

    public class XFWorkerLoadProfile : IXFItemLoadingWorker {
        private FBPerson _pers;

        public FBPerson ParsedPersion {
            get { return _pers; }
        }
        public XFWorkerLoadProfile(FBPerson pers) {
            _pers = pers;
        }

        public void DoWork() {
            FBCache.BlockNextCache = true;
            _pers.Activities.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Interests.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Music.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Television.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Movies.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Books.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Events.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            _pers.Statuses.Parse(_pers.id);

            FBCache.BlockNextCache = true;
            // The person's own fields are parsed last, after all the collections.
            _pers.Parse();
        }
    }
}
