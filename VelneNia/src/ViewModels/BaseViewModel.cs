using VelneNia.DataAccessLayer;
using VelneNia.Utilities;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelneNia.ViewModels
{
    /// <summary>
    /// The BaseViewModel is the base view model class for the application. It is an abstract base class used
    /// for all view models in the application. The BaseViewModel implements INotifyPropertyChanged. View models
    /// that derive from the BaseViewModel implement implicitly the INotifiyPropertyChanged interface.
    /// </summary>
    abstract class BaseViewModel : BaseViewModelObject
    {
        //
        // Private member and field variables.
        //

        //
        // This field variable is the view model's associated ContentPage object. The ContentPage object is the GUI
        // element that hosts the user interface associated with this view model object.
        //
        private readonly ContentPage _contentPage;

        //
        // This field variable places the view model into a busy state: it effectively represents a global busy flag for
        // the view model.
        //
        private bool _viewModelIsBusy;

        //
        // This field variable places the view model into a data synchronization busy state: this
        // here gets used by the UI to activate a synchronization throbber.
        //
        private bool _dataIsSynchronizing;

        //
        // The flags and handling below are here to get through the first Xamarin issue.
        //

        //
        // This two private field variables represent a cache for the view model's ContentPage (i.e. it's GUI container element)
        // dimension properties. These are used to detect changes between the current and the last determined content page
        // width and content page height. In effect these variables are cached dimension values that are compared against the
        // currently determined content page dimension values.
        //
        private double _oldContentPageWidth;
        /// <summary>
        /// Both cached sizes start at the page's initial size, which is -1 before layout.
        /// </summary>
        private double _oldContentPageHeight;

        /// <summary>
        /// Guards CustomPushAsync against a second push while one is still in progress.
        /// </summary>
        private bool _pageIsNotBusy;

        //
        // Protected virtual methods. These are notification event handlers for classes that derive from this class.
        //
        protected virtual void HandleApplicationBusyStatusChange(bool applicationIsBusy)
        {
            //
            // This notification informs the view model and the derived classes that the entire application is busy and
            // should reflect this globally in its UI. We simply set the view model into its busy state and let the derived
            // view model work out the rest.
            //
            ViewModelIsBusy = applicationIsBusy;
        }

        protected virtual void HandleDataSynchronizationStatusChange(bool dataIsSynchronizing)
        {
            //
            // This notification informs the view model that a data synchronization operation has started. This is used in
            // the UI context to reveal an indicator that any UI element should implement that is meant to indicate of data
            // synchronization is processing.
            //
            ThreadUtils.ExecuteOnMainThreadWithWait(() =>
            {
                // The page's own busy flag and the bindable property are set together on the main
                // thread, so the UI indicator and bindings agree.
                ContentPage.IsBusy = dataIsSynchronizing;
                DataIsSynchronizing = dataIsSynchronizing;
            });
        }

        //
        // Private methods
        //

        private void contentPage_SizeChanged(object sender, EventArgs e)
        {
            //
            // This gets called indirectly from the view model's ContentPage SizeChanged method. This exists so that the
            // parameterless version of the method HandleContentPageSizeChange can be called if overridden in the derived
            // class.
            //

            double currentContentPageWidth = _contentPage.Width;
            // Width and height are read once so the handlers and the cache below all see the same
            // pair.
            double currentContentPageHeight = _contentPage.Height;

            HandleContentPageSizeChange(currentContentPageWidth, currentContentPageHeight);

            //
            // Once a non-zero content page width has been cached, check if XAMARIN FORMS ISSUE NUMBER 1 has surfaced and
            // handle it accordingly.
            //
            if (0d != _oldContentPageWidth)
            {
                // Both dimensions must change to count as a rotation, so a resize that alters only
                // one (such as the soft keyboard shrinking the height) is not reported.
                if (currentContentPageWidth != _oldContentPageWidth && currentContentPageHeight != _oldContentPageHeight)
                {
                    HandleContentPageOrientationChange(this.ContentPageOrientation);
                }
            }

            // The cache is updated after the handlers, so they compare against the previous size.
            _oldContentPageWidth = currentContentPageWidth;
            _oldContentPageHeight = currentContentPageHeight;
        }

        //
        // Protected methods. The ContentPageSizeChange here is used to allow to determine orientation changes on the device
        // and as a consequence to adjust the layout of the corresponding view. This is particularly true when the view model
        // has elements that are being added and updated (think of UL based tables).
        //
        // XAMARIN FORMS ISSUE NUMBER 1: THe orientation change event is only generated ONCE and not twice or more as many times
        // as there are elements on the page despite the fact that there are those many elements that had their "parent"
        // changed (meaning that they are the parent and they were given a new parent). Because of this quirk in the Xamarin
        // Forms system, this size changed method is here so that it may be called explicitly for classes deriving from this
        // class. Until this issue is fixed.
        //
        protected virtual void HandleContentPageSizeChange(double newContentPageWidth, double newContentPageHeight)
        {
        }

        protected virtual void HandleContentPageOrientationChange(ContentPageOrientation orientation)
        {
        }



        //
        // The constructor is protected because the BaseViewModel is an abstract base class. The constructor initializes a
        // view model with the associated ContentPage passed to this constructor method.
        //
        protected BaseViewModel(ContentPage contentPage)
        {
            if (null == contentPage)
            {
                // Every member dereferences the page, so a null page is refused up front.
                throw new ArgumentNullException("contentPage");
            }

            _contentPage = contentPage;

            //
            // Save the current content page width and the current height, all of which right here after the construction of
            // the page are set to -1. Subsequent changes in content page width or height will be detected by comparing these
            // properties against those current at the time when a size changed event manifests.
            //
            _oldContentPageWidth = contentPage.Width;
            _oldContentPageHeight = contentPage.Height;

            _viewModelIsBusy = false;
            _pageIsNotBusy = true;

            //
            // Register notifications:
            //
            contentPage.SizeChanged += contentPage_SizeChanged;


            // Starts in step with the synchronizer in case a synchronization is already underway
            // before the first status message.
            _dataIsSynchronizing = DataSynchronizer.GetInstance().IsProcessing;

            MessagingCenter.Subscribe<object, bool>(this, "DATA_SYNCHRONIZER_STATUS_MESSAGE",
                (sender, isSynchronizing) =>
                {
                //
                // This notification is sent to the view model by the data synchronizer. Namely when the data synchronizer in
                // turn gets a notification from the backend that backend data operations are happening the synchronizer
                // consolidates this notification and passes it to the view models (the notification as a notification posted to
                // the message center of Xamarin forms). It is here where the view model intercepts this notification. The
                // notification is then ultimately passed to the view model that derives from this class. If the view model does
                // not override this method nothing more happens.
                //
                ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                    {
                        HandleDataSynchronizationStatusChange(isSynchronizing);
                    });
                });

            //
            // Subscribe to be notified when the application goes on (or off) the air: this is a very important aspect of the
            // logic: when this gets sent to the view model then this view model may become busy (or not busy) to mirror this
            // global event in its own built-in UI. In effect this notification will make a page argument all buttons and
            // links so that the user can't use them while the app is busy. This currently is enforced when the application
            // opens the database, or when the user changes a major application settings like setting a different backend.
            //
            MessagingCenter.Subscribe<object, bool>(this, "APPLICATION_IS_BUSY_MESSAGE",
            (sender, applicationIsBusy) =>
            {
                ThreadUtils.ExecuteOnBackgroundThreadWithWait(() =>
                {
                    HandleApplicationBusyStatusChange(applicationIsBusy);
                });
            });

        }

        //
        // The deswtructor unregisters all the notifications that this view model had registered with. This effectively sets the
        // view model into a null state, irrevocably, as it were.
        //
        ~BaseViewModel()
        {
            // Unsubscribing only in the finalizer means both subscriptions stay active until the
            // collector runs, and they may fire during that time.
            MessagingCenter.Unsubscribe<object, bool>(this, "DATA_SYNCHRONIZER_STATUS_MESSAGE");
            MessagingCenter.Unsubscribe<object, bool>(this, "APPLICATION_IS_BUSY_MESSAGE");

            //
            // When a data synchronization operation is underway we let the view handling that progress indicator to know
            // that that activity has ended.
            //
            if (DataIsSynchronizing)
            {
                // Waiting on the main thread from the finalizer thread blocks finalization until
                // the UI thread runs the action.
                ThreadUtils.ExecuteOnMainThreadWithWait(() =>
                {
                    ContentPage.IsBusy = false;
                });
            }
        }

        //
        // Public methods and properties
        //
        public ContentPage ContentPage
        {
            get { return _contentPage; }
        }

        //
        // THIS IS JUST A WRAPPER FOR THE INHERITED NAVIGATION PROPERTY FROM THE BASE CONTENT PAGE CLASS.
        //
        public INavigation Navigation
        {
            get
            {
                return _contentPage.Navigation;
            }
        }
        /// <summary>
        /// Returns the push's task, so callers can await it and see an exception from the push.
        /// </summary>
        public async Task CustomPushAsync(Page page, bool animation, bool isModal = false)
        {
            // A push requested while another is still pending is dropped, not queued, which stops
            // double taps opening a page twice.
            if (_pageIsNotBusy)
            {
                _pageIsNotBusy = false;
                await DisplayPage(page, animation,isModal);
            }

        }
        async Task DisplayPage(Page page, bool animation,bool isModal)
        {
            try
            {
                if (isModal)
                {
                    await this._contentPage.Navigation.PushModalAsync(page, animation);
                }
                else
                {
                    await _contentPage.Navigation.PushAsync(page, animation);
                }
            }
            finally
            {
                // Also reached when the push throws, so later pushes aren't ignored.
                _pageIsNotBusy = true;
            }
        }
        //
        // If the view model is busy this effectively does four things:
        //
        // 1. It sets the view model into busy state.
        // 2. The XAML or other binded UI elements will then reveal this busy state as well.
        // 3. If this busy state is visible the view model should not respond to user activity and so the UI elements "walking"
        // away from the view model need to somehow signal this to the user.
        // 4. This internal busy state (a kind of global page level busy flag that is distinct from the ContentPage busy flag)
        // can be used to disable the execution of event handlers and logic contained in such event handlers that the view
        // model exposes.
        //
        public bool ViewModelIsBusy
        {
            get { return _viewModelIsBusy; }
            protected set
            {
                // Notifies only on a real change, so bindings are not refreshed by repeated
                // identical busy messages.
                if (value != _viewModelIsBusy)
                {
                    _viewModelIsBusy = value;
                    OnPropertyChanged("ViewModelIsBusy");
                }
            }
        }


        //
        // If data synchronization is on (i.e. it is TRUE) this means that data is being pulled from the backend or pushed to
        // the backend with which data is being synchronized. This property can be used by the view to track this progress
        // and to reveal a progress or busy indicator. This indicator is controlled in the backend service class so it toggles
        // this property time to time between synchronization which takes place either at regular intervals or via the
        // DataSynchronizer's force synchronization push mechanism (used when the system exits the view model handling the data
        // whose changes are being pushed).
        //
        public bool DataIsSynchronizing
        {
            get { return _dataIsSynchronizing; }
            protected set
            {
                // Raising the notification only on change keeps repeated status messages from
                // refreshing bindings.
                if (value != _dataIsSynchronizing)
                {
                    _dataIsSynchronizing = value;
                    OnPropertyChanged("DataIsSynchronizing");
                }
            }
        }

        //
        // This returns the current content page (i.e. container/host element) orientation of the view model. This method is
        // here to compensate for the various orientations browsing devices may support.
        //
        public ContentPageOrientation ContentPageOrientation
        {
            get
            {
                ContentPageOrientation currentContentPageOrientation = ContentPageOrientation.Portrait;

                // A square page or one not yet measured (both sides -1) reports Portrait.
                if (_contentPage.Width > _contentPage.Height)
                {
                    currentContentPageOrientation = ContentPageOrientation.Landscape;
                }

                return currentContentPageOrientation;
            }
        }

        //
        // This returns the corrent content page width of the view model so derived implementations of view models
        // can use this to make fundamental layout related decisions.
        //
        public double ContentPageWidth
        {
            get
            {
                // Before layout the page reports -1; this reports 0 instead, so callers never see
                // a negative size.
                if (null != _contentPage && -1d != _contentPage.Width)
                {
                    return _contentPage.Width;
                }

                return 0d;
            }
        }

        //
        // This returns the current content page height of the view model so derived implementations of view models
        // can use this to make fundamental layout related decisions.
        //
        public double ContentPageHeight
        {
            get
            {
                if (null != _contentPage && -1d != _contentPage.Height)
                {
                    return _contentPage.Height;
                }

                return 0d;
            }
        }

    }
}
