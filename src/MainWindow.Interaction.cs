/*
 * Code-behind of the launcher window. It opens the stored data, hands it to a MainViewModel, and
 * routes button, key, drop and mouse events to that model or to the WindowStateManager. Reordering
 * a shortcut is a small state machine driven by the mouse. A press on a shortcut's grid starts a
 * preview. More than 3 pixels of sideways travel turns it into a file drag (with Ctrl) or a move,
 * and the release ends either one. Closing commits the data before the state manager is disposed.
 */
namespace Zalsabex.RocketLaunch
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Button = System.Windows.Controls.Button;
    using DataFormats = System.Windows.DataFormats;
    using Grid = System.Windows.Controls.Grid;

    using Zalsabex.RocketLaunch.Data;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Attached to a group's drop area; LinkContainer_Drop reads it from the sender to learn
        /// which group the dropped files join.
        /// </summary>
        public static readonly DependencyProperty LinkContainerProperty =
            DependencyProperty.RegisterAttached("LinkContainer", typeof(LinkContainer), typeof(MainWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Attached to each shortcut's grid. While a move is under way, a grid that is given the
        /// moving link becomes the move's element and takes mouse capture, so the gesture carries
        /// on through that grid.
        /// </summary>
        public static readonly DependencyProperty LinkProperty =
            DependencyProperty.RegisterAttached("Link", typeof(Link), typeof(MainWindow), new UIPropertyMetadata((s, e) =>
                {
                    var element = s as Grid;
                    if (element != null)
                    {
                        var window = Window.GetWindow(element) as MainWindow;
                        if (window._isMoving)
                        {
                            object link = GetLink(element);
                            if (window._movingLink == link)
                            {
                                window._movingElement = element;
                                Mouse.Capture(element);
                            }
                        }
                    }
                }));
        
        private readonly WindowStateManager _windowStateManager;

        private MainViewModel model;

        /// <summary>
        /// Cleared by the first Activated event, so the start-up minimize happens only once.
        /// </summary>
        private bool _firstActivation = true;

        /// <summary>
        /// Set by a press on a shortcut; _movePreviewStart is the X of the press within that grid,
        /// the origin for the 3-pixel threshold.
        /// </summary>
        private bool _isMovingPreview = false;
        private double _movePreviewStart = 0;

        /// <summary>
        /// _movingLink is the shortcut being reordered and _movingElement the grid holding capture
        /// for it; only mouse moves from that grid shift the link.
        /// </summary>
        private bool _isMoving = false;
        private Link _movingLink = null;
        private IInputElement _movingElement = null;

        public MainWindow()
        {
            // Entities are kept in a Data folder beside the executable, and Initialize loads them
            // before the view model reads the context.
            var applicationContext = new ApplicationContext(new Stasy.SyncProvider.ListSyncProvider(AppDomain.CurrentDomain.BaseDirectory + "\\Data"));
                
            applicationContext.Initialize();

            _windowStateManager = new WindowStateManager(this, this.Title);

            // Model is assigned before InitializeComponent, so it is already set when the XAML
            // content loads.
            this.Model = new MainViewModel(applicationContext, _windowStateManager);
        
            InitializeComponent();
        }

        public MainViewModel Model
        {
            get { return model; }
            private set { model = value; }
        }

        public static LinkContainer GetLinkContainer(DependencyObject obj)
        {
            return (LinkContainer)obj.GetValue(LinkContainerProperty);
        }

        public static void SetLinkContainer(DependencyObject obj, LinkContainer value)
        {
            obj.SetValue(LinkContainerProperty, value);
        }

        /// <summary>
        /// Offers the link effect only for file drops; other data keeps the effects it arrived
        /// with.
        /// </summary>
        private void LinkContainer_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Link;

            e.Handled = true;
        }

        private void LinkContainer_Drop(object sender, System.Windows.DragEventArgs e)
        {
            var linkContainer = GetLinkContainer(sender as DependencyObject);
            // Each dropped file path becomes a shortcut in the group attached to the sender, in
            // the order the paths arrive.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var filePaths = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                foreach (var filePath in filePaths)
                    this.Model.AddLink(linkContainer, filePath);
            }

            e.Handled = true;
        }

        private void btnRunCommand_Click(object sender, RoutedEventArgs e)
        {
            this.Model.Run();
        }

        private void tbRunCommand_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.Model.Run();
        }

        private void btnRemoveLink_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var link = btn.CommandParameter as Link;
            this.Model.RemoveLink(link);
        }

        private void imageButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var link = btn.CommandParameter as Link;
            this.Model.RunLink(link);
        }

        private void btnAddContainer_Click(object sender, RoutedEventArgs e)
        {
            this.Model.AddLinkContainer();
        }

        private void btnRemoveContainer_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var container = btn.CommandParameter as LinkContainer;
            this.Model.RemoveLinkContainer(container);
        }
        
        private void btnMoveContainerUp_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var container = btn.CommandParameter as LinkContainer;
            this.Model.MoveLinkContainerUp(container);
        }

        private void btnMoveContainerDown_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var container = btn.CommandParameter as LinkContainer;
            this.Model.MoveLinkContainerDown(container);
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this._windowStateManager.Minimize();
        }

        private void pinArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Goes through IsPinned so the model flag and Topmost change together.
            this.IsPinned = !this.IsPinned;
            e.Handled = true;
        }

        private void mainBorder_Drag(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                DragMove();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Shows a wait message, writes all entities through the context, and only then
            // disposes the state manager.
            this._windowStateManager.Inform("Application is closing", "Please wait...");
            this.Model.CommitContext();
            this._windowStateManager.Dispose();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // On the first activation only, the notify icon is shown and the window is minimized.
            if (this._firstActivation)
            {
                this._firstActivation = false;
                _windowStateManager.IsNotifyIconVisible = true;
                _windowStateManager.Minimize();
            }
        }

        public static Link GetLink(DependencyObject obj)
        {
            return (Link)obj.GetValue(LinkProperty);
        }

        public static void SetLink(DependencyObject obj, Link value)
        {
            obj.SetValue(LinkProperty, value);
        }

        private void actionsGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as Grid;

            // A press only arms a preview: the link and grid are recorded and the grid captures
            // the mouse, so later moves and the release still reach it after the pointer leaves.
            _isMovingPreview = true;
            _movePreviewStart = e.GetPosition(element).X;
            _movingElement = element;
            _movingLink = GetLink(element);
            Mouse.Capture(element);
            
            e.Handled = true;
        }

        private void actionsGrid_MouseMove(object sender, MouseEventArgs e)
        {
            var element = sender as Grid;

            if (_isMovingPreview)
            {
                // Once sideways travel exceeds 3 pixels the gesture is decided, and both branches
                // clear the preview flag. For example, a press at X 10 decides at X 14 (a distance
                // of 4) but is still a preview at X 12.
                if (Math.Abs(e.GetPosition(_movingElement).X - _movePreviewStart) > 3)
                {
                    // With either Ctrl key held, the shortcut's path is offered as a file drop for
                    // copying; DoDragDrop returns when that drag ends.
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        var dataObject = new DataObject(DataFormats.FileDrop, new[] { _movingLink.Path });
                        DragDrop.DoDragDrop(element, dataObject, DragDropEffects.Copy);
                        _isMovingPreview = false;
                    }
                    else
                    {
                        _isMovingPreview = false;
                        // Without Ctrl the gesture becomes a move, and from here each pointer step
                        // past the grid's edge shifts the link.
                        _isMoving = true;
                    }
                }

                e.Handled = true;
            }
            else if(_isMoving)
            {
                if (_movingElement == element)
                {
                    var x = e.GetPosition(element).X;
                    // Leaving past the left edge calls SendLeft unless the Index is 1; leaving
                    // past the right edge calls SendRight unless the link has its group's highest
                    // Index. With Indexes 1 to 3, the link at 1 ignores a left exit and the link
                    // at 3 ignores a right exit.
                    if (x < 0)
                    {
                        var link = GetLink(element);
                        if (link.Index > 1)
                            link.SendLeft();
                    }
                    else if (x > element.ActualWidth)
                    {
                        var link = GetLink(element);
                        if (link.LinkContainer.Links.OrderBy(it => it.Index).Last() != link)
                            link.SendRight();
                    }
                }
                e.Handled = true;
            }
        }

        private void actionsGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The release ends a preview or a move alike and frees capture, so the next press
            // starts afresh.
            _isMovingPreview = false;
            _isMoving = false;
            Mouse.Capture(null);
            e.Handled = true;
        }




        /// <summary>
        /// Reads the model's pinned flag; the setter also keeps the window Topmost while pinned.
        /// </summary>
        public bool IsPinned
        {
            get
            {
                return this.Model.IsPinned;
            }
            set
            {
                this.Model.IsPinned = value;
                this.Topmost = value;
            }
        }
    }
}
