using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Messenger.ViewModels
{
    /// <summary>
    /// One node of the organization tree (base of MemberViewModel). The TreeView binds IsExpanded,
    /// IsSelected and Background of each item and shows Children below it.
    /// </summary>
    public class TreeViewItemViewModel : ViewModelBase
    {
        private readonly TreeViewItemViewModel _parent;
        private readonly ObservableCollection<TreeViewItemViewModel> _children;

        private bool _isExpanded;
        private bool _isSelected;
        private bool _isMatch = true;
        private bool _isCreateGroup;
        private bool _isGroup;
        private bool _isMeGroup;
        private int _order;
        private Brush _background;

        /// <summary>
        /// Callers pass lazyLoadChildren = (member is Group). No placeholder child is put into
        /// Children for it: every such node is a GroupViewModel, which fills Children from its own
        /// constructor, and the tree code casts every child to MemberViewModel and reads
        /// Children.Count as the real number of entries.
        /// </summary>
        protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren, int order = 0)
        {
            _parent = parent;
            _order = order;
            _children = new ObservableCollection<TreeViewItemViewModel>();
        }

        public ObservableCollection<TreeViewItemViewModel> Children
        {
            get { return _children; }
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The topmost ancestor; a node without a parent is its own root.
        /// </summary>
        public TreeViewItemViewModel Root
        {
            get
            {
                TreeViewItemViewModel root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                return root;
            }
        }

        /// <summary>
        /// Expanding a node also expands every ancestor, so the node can be seen.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);

                if (_isExpanded && _parent != null)
                {
                    _parent.IsExpanded = true;
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Whether the node matches the current search (MemberViewModel.Apply); an empty search
        /// matches every node, so a new node starts matched. Keyboard navigation skips unmatched
        /// nodes while a search is active.
        /// </summary>
        public bool IsMatch
        {
            get { return _isMatch; }
            set { SetProperty(ref _isMatch, value); }
        }

        /// <summary>
        /// True while the node's name is being edited inline (new or renamed list).
        /// </summary>
        public bool IsCreateGroup
        {
            get { return _isCreateGroup; }
            set { SetProperty(ref _isCreateGroup, value); }
        }

        public bool IsGroup
        {
            get { return _isGroup; }
            set { SetProperty(ref _isGroup, value); }
        }

        /// <summary>
        /// True for the groups on the path to the signed-in user.
        /// </summary>
        public bool IsMeGroup
        {
            get { return _isMeGroup; }
            set { SetProperty(ref _isMeGroup, value); }
        }

        /// <summary>
        /// Position of the node in the fully expanded tree, numbered depth-first from the roots.
        /// </summary>
        public int Order
        {
            get { return _order; }
            set { SetProperty(ref _order, value); }
        }

        /// <summary>
        /// Row background; the views use it to mark multi-selected rows.
        /// </summary>
        public Brush Background
        {
            get { return _background; }
            set { SetProperty(ref _background, value); }
        }

        /// <summary>
        /// Fills Children. A leaf has nothing to load; GroupViewModel overrides this and builds its
        /// members' nodes.
        /// </summary>
        protected virtual void LoadChildren()
        {
        }
    }
}
