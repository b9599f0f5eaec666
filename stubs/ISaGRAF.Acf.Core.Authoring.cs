// Stand-in for the authoring core of the project tree (ISaGRAF.Acf.Core.Authoring): solution, projects, element collections, tree nodes, node types, styles and documents, all kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.DistributedComponents;

namespace ISaGRAF.Acf.Core.Authoring
{
    public enum AcfCommandStatus
    {
        Disabled,
        Enabled,
    }

    public enum AcfImportExportStatus
    {
        Importing,
        Imported,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfDocumentManagerAttribute : Attribute
    {
        public AcfDocumentManagerAttribute(Type documentManagerType, int priority)
        {
            DocumentManagerType = documentManagerType;
            Priority = priority;
        }

        public Type DocumentManagerType { get; }

        public int Priority { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfPortAttribute : Attribute
    {
        public AcfPortAttribute(Type portType)
        {
            PortType = portType;
        }

        public Type PortType { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AcfTreeNodeTypeAttribute : Attribute
    {
        public AcfTreeNodeTypeAttribute(Type nodeType)
        {
            NodeType = nodeType;
        }

        public Type NodeType { get; }

        public Type AcfCamProjectType { get; set; }
    }

    public class AcfDocumentSavedEventArgs : EventArgs
    {
    }

    public delegate void AcfTreeNodeCommandQueryHandler(IAcfTreeNode node, ref AcfCommandStatus status, ref string text);

    public interface IAcfNamedPart
    {
        string Name { get; set; }
    }

    public interface IAcfElement
    {
        IAcfElement Parent { get; set; }

        // The top of the Parent chain (the element itself when it has no parent).
        IAcfElement Root { get; }
    }

    public interface IAcfCam
    {
    }

    public interface IAcfCamProject : IAcfCam, IAcfElement, IServiceProvider
    {
    }

    public interface IAcfDocument
    {
        bool IsDirty { get; set; }

        event EventHandler<AcfDocumentSavedEventArgs> DocumentSaved;
    }

    public interface IAcfNotifyChange
    {
        event ListChangedEventHandler ListChanged;
    }

    public interface IAcfCollection : IEnumerable, IAcfNotifyChange
    {
        // The element that owns the collection.
        object Aggregator { get; }

        IBindingList BindingList { get; }
    }

    public interface IAcfCollection<T> : IAcfCollection, IList<T>, INotifyCollectionChanged
    {
    }

    // Element collection: one list, seen both as IList<T> and as a binding list. Both
    // ListChanged and CollectionChanged are raised with the collection itself as sender.
    public class AcfCollection<T> : IAcfCollection<T>
    {
        private readonly ItemList items;

        public AcfCollection(object aggregator)
        {
            Aggregator = aggregator;
            items = new ItemList(this);
            items.ListChanged += (sender, e) => ListChanged?.Invoke(this, e);
        }

        public event ListChangedEventHandler ListChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public object Aggregator { get; }

        public IBindingList BindingList
        {
            get { return items; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private sealed class ItemList : BindingList<T>
        {
            private readonly AcfCollection<T> owner;

            public ItemList(AcfCollection<T> owner)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, T item)
            {
                base.InsertItem(index, item);
                owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }

            protected override void RemoveItem(int index)
            {
                T item = this[index];
                base.RemoveItem(index);
                owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }

            protected override void SetItem(int index, T item)
            {
                T oldItem = this[index];
                base.SetItem(index, item);
                owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }

    public interface IAcfProject : IAcfNamedPart
    {
        IAcfCamProject CamProject { get; }

        IAcfTreeNode FindTreeNode(IAcfCamProject camProject);
    }

    public class AcfProject : IAcfProject
    {
        public string Name { get; set; }

        public IAcfCamProject CamProject { get; set; }

        // Top node of the project's tree.
        public IAcfTreeNode RootNode { get; set; }

        // Searches the project tree for the node that shows the given element.
        public IAcfTreeNode FindTreeNode(IAcfCamProject camProject)
        {
            return AcfTreeNode.FindNode(RootNode, node => node.Selection != null && ReferenceEquals(node.Selection.Element, camProject));
        }
    }

    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("987B5E19-57F5-5261-BFA7-EBE1AD2A33A7")]
    public interface IAcfSolution
    {
        IAcfCollection<IAcfProject> Projects { get; }

        string FullName { get; }
    }

    public class AcfSolution : IAcfSolution
    {
        public AcfSolution()
        {
            Projects = new AcfCollection<IAcfProject>(this);
        }

        public IAcfCollection<IAcfProject> Projects { get; }

        public string FullName { get; set; }
    }

    // What a tree node stands for: the element it shows and the configuration, library and
    // project it belongs to.
    public class AcfSelection
    {
        public IAcfElement Element { get; set; }

        public IAcfConfiguration Configuration { get; set; }

        public IAcfCamProject Library { get; set; }

        public IAcfCamProject CamProject { get; set; }

        public IAcfProject Project { get; set; }

        // A selection for a child element: the context is kept, and a configuration element
        // becomes the selection's configuration.
        public AcfSelection ForElement(IAcfElement element)
        {
            return new AcfSelection
            {
                Element = element,
                Configuration = element as IAcfConfiguration ?? Configuration,
                Library = Library,
                CamProject = CamProject,
                Project = Project,
            };
        }
    }

    public interface IAcfTreeNode
    {
        AcfSelection Selection { get; }

        IList<IAcfTreeNode> Nodes { get; }

        IAcfTreeNode Parent { get; set; }
    }

    public class AcfTreeNode : IAcfTreeNode
    {
        // Image indexes are handed out per style guid, in order of first use.
        private static readonly List<Guid> ImageStyles = new List<Guid>();

        private readonly List<IAcfTreeNode> nodes = new List<IAcfTreeNode>();

        public AcfSelection Selection { get; set; }

        public IList<IAcfTreeNode> Nodes
        {
            get { return nodes; }
        }

        public IAcfTreeNode Parent { get; set; }

        // The node type that created this node.
        public AcfTreeNodeType NodeType { get; set; }

        // Document opened for the node, if any.
        public IAcfDocument Document { get; set; }

        // Services for the node; when not set, the node's project is asked.
        public IServiceProvider ServiceProvider { get; set; }

        public virtual string Caption
        {
            get
            {
                IAcfNamedPart named = Selection?.Element as IAcfNamedPart;
                return named?.Name;
            }
        }

        public virtual int ImageIndex
        {
            get { return GetImageIndex(NodeType != null ? NodeType.StyleDefault : Guid.Empty); }
        }

        public static IAcfTreeNode FindNode(IAcfTreeNode start, Func<IAcfTreeNode, bool> match)
        {
            if (start == null)
            {
                return null;
            }

            if (match(start))
            {
                return start;
            }

            foreach (IAcfTreeNode child in start.Nodes)
            {
                IAcfTreeNode found = FindNode(child, match);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public int GetImageIndex(Guid style)
        {
            lock (ImageStyles)
            {
                int index = ImageStyles.IndexOf(style);
                if (index < 0)
                {
                    ImageStyles.Add(style);
                    index = ImageStyles.Count - 1;
                }

                return index;
            }
        }

        public object GetService(Type serviceType)
        {
            IServiceProvider provider = ServiceProvider ?? Selection?.CamProject;
            return provider?.GetService(serviceType);
        }

        // The object shown in the property grid for this node.
        public object GetPropertyObject()
        {
            return Selection?.Element;
        }

        public IAcfTreeNodeFactory GetFactory(Guid nodeTypeId)
        {
            AcfTreeNodeType nodeType = NodeType?.Service?.GetNodeType(nodeTypeId) as AcfTreeNodeType;
            return new AcfTreeNodeFactory(this, nodeType);
        }

        public void AddChild(IAcfTreeNode child)
        {
            child.Parent = this;
            nodes.Add(child);
        }

        public void RemoveChild(IAcfTreeNode child)
        {
            if (nodes.Remove(child))
            {
                child.Parent = null;
            }
        }

        // Orders the children by caption.
        public void RefreshChildren()
        {
            List<IAcfTreeNode> sorted = nodes.OrderBy(n => (n as AcfTreeNode)?.Caption, StringComparer.OrdinalIgnoreCase).ToList();
            nodes.Clear();
            nodes.AddRange(sorted);
        }

        public void RefreshParentChildren(bool sort)
        {
            AcfTreeNode parent = Parent as AcfTreeNode;
            if (parent != null && sort)
            {
                parent.RefreshChildren();
            }
        }

        public virtual void PostInit()
        {
        }

        public virtual bool CanDeleteItem()
        {
            return Parent != null;
        }

        // Removes the node from its parent and its element from the owning collection.
        public virtual void Delete()
        {
            IAcfElement element = Selection?.Element;
            if (element != null && element.Parent is IAcfConfigurationCollectionProvider configurations && element is IAcfConfiguration configuration)
            {
                configurations.Configurations.Remove(configuration);
            }
            else if (element != null && element.Parent is IAcfResourceCollectionProvider resources && element is IAcfResource resource)
            {
                resources.Resources.Remove(resource);
            }
            else if (element != null && element.Parent is IAcfPouCollectionProvider pous && element is IAcfPou pou)
            {
                pous.Pous.Remove(pou);
            }

            (Parent as AcfTreeNode)?.RemoveChild(this);
        }

        public virtual string GetEditLabel()
        {
            return Caption;
        }

        public virtual void SetEditLabel(string label)
        {
            IAcfNamedPart named = Selection?.Element as IAcfNamedPart;
            if (named != null)
            {
                named.Name = label;
            }
        }

        public virtual void RenameAcfTreeNode(string label)
        {
            SetEditLabel(label);
        }

        public bool CanCopy()
        {
            return CopyQuery();
        }

        public void Copy(IAcfExportSession session)
        {
            CopyInvoke(session);
        }

        public bool CanPaste(IAcfPortFactory host, IAcfEnvelope envelope)
        {
            return PasteQuery(host, envelope);
        }

        public void Paste(IAcfPortFactory host, IAcfEnvelope envelope)
        {
            PasteInvoke(host, envelope);
        }

        protected virtual bool CopyQuery()
        {
            return Selection?.Element != null;
        }

        protected virtual void CopyInvoke(IAcfExportSession envelope)
        {
            envelope.Export(Selection?.Element);
        }

        protected virtual bool PasteQuery(IAcfPortFactory host, IAcfEnvelope envelope)
        {
            return host != null && envelope != null;
        }

        // Imports the envelope's elements under this node's element.
        protected virtual void PasteInvoke(IAcfPortFactory host, IAcfEnvelope envelope)
        {
            if (envelope == null)
            {
                return;
            }

            IAcfImportSession session = host.CreateImportSession(envelope);
            session.AddOwnerParameters(Selection?.Element).ImportedElements.AddRange(envelope.GetRootElements());
            session.ImportParameterized();
        }
    }

    public interface IAcfTreeNodeFactory
    {
        // A null node type means the factory's own node type.
        IAcfTreeNode AddChildNode(IAcfElement element, IAcfTreeNodeType nodeType);
    }

    // Creates child nodes under one parent node (PostInit is left to the caller).
    public class AcfTreeNodeFactory : IAcfTreeNodeFactory
    {
        private readonly AcfTreeNode parent;
        private readonly AcfTreeNodeType defaultNodeType;

        public AcfTreeNodeFactory(AcfTreeNode parent, AcfTreeNodeType defaultNodeType)
        {
            this.parent = parent;
            this.defaultNodeType = defaultNodeType;
        }

        public IAcfTreeNode AddChildNode(IAcfElement element, IAcfTreeNodeType nodeType)
        {
            AcfTreeNodeType type = nodeType as AcfTreeNodeType ?? defaultNodeType;
            AcfTreeNode child = type != null ? type.CreateAcfTreeNode() : new AcfTreeNode();
            child.NodeType = type;
            AcfSelection context = parent.Selection ?? new AcfSelection();
            child.Selection = context.ForElement(element);
            parent.AddChild(child);
            return child;
        }
    }

    public interface IAcfTreeNodeCommand
    {
        event Action<IAcfTreeNode> Invoke;

        event AcfTreeNodeCommandQueryHandler Query;
    }

    public class AcfTreeNodeCommand : IAcfTreeNodeCommand
    {
        public AcfTreeNodeCommand(CommandID commandId)
        {
            CommandId = commandId;
        }

        public event Action<IAcfTreeNode> Invoke;

        public event AcfTreeNodeCommandQueryHandler Query;

        public CommandID CommandId { get; }

        // Lets every Query handler adjust the status and text, starting from Disabled.
        public AcfCommandStatus QueryStatus(IAcfTreeNode node, out string text)
        {
            AcfCommandStatus status = AcfCommandStatus.Disabled;
            text = null;
            Query?.Invoke(node, ref status, ref text);
            return status;
        }

        public void Execute(IAcfTreeNode node)
        {
            Invoke?.Invoke(node);
        }
    }

    public interface IAcfTreeNodeType
    {
        IAcfTreeNodeCommand GetCommandHandler(CommandID cmdId);
    }

    // Base of the node types: creates nodes, builds children and holds the node commands.
    public class AcfTreeNodeType : IAcfTreeNodeType
    {
        private readonly Dictionary<CommandID, AcfTreeNodeCommand> commands = new Dictionary<CommandID, AcfTreeNodeCommand>();

        public event Action<IAcfTreeNode> OnDoubleClick;

        public IAcfTreeNodeService Service { get; set; }

        // Node types are identified by the Guid of their class.
        public Guid NodeTypeId
        {
            get { return GetType().GUID; }
        }

        public virtual Guid[] Parents
        {
            get { return new Guid[0]; }
        }

        public virtual int SortPriority
        {
            get { return 0; }
        }

        public virtual Guid StyleDefault
        {
            get { return Guid.Empty; }
        }

        public virtual Guid StyleExpanded
        {
            get { return StyleDefault; }
        }

        public virtual AcfTreeNode CreateAcfTreeNode()
        {
            return new AcfTreeNode();
        }

        public virtual void InitCommands()
        {
        }

        // Each command id has one handler object, created on first request.
        public IAcfTreeNodeCommand GetCommandHandler(CommandID cmdId)
        {
            AcfTreeNodeCommand command;
            if (!commands.TryGetValue(cmdId, out command))
            {
                command = new AcfTreeNodeCommand(cmdId);
                commands.Add(cmdId, command);
            }

            return command;
        }

        public void DoubleClick(IAcfTreeNode node)
        {
            OnDoubleClick?.Invoke(node);
        }

        // Lets this node type add its children under a parent node.
        public void BuildChildren(AcfTreeNode parentNode)
        {
            OnParentBuild(parentNode, new AcfTreeNodeFactory(parentNode, this));
        }

        public void PasteIntoParent(AcfTreeNode nodeToPaste, IAcfPortFactory host, IAcfEnvelope envelope)
        {
            OnParentPaste(nodeToPaste, host, envelope);
        }

        protected virtual void OnParentBuild(IAcfTreeNode parentNode, IAcfTreeNodeFactory factory)
        {
        }

        protected virtual void OnParentPaste(AcfTreeNode nodeToPaste, IAcfPortFactory host, IAcfEnvelope envelope)
        {
            nodeToPaste?.Paste(host, envelope);
        }
    }

    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("224DE0B4-3872-5FE6-B11E-B7F9D5A4EC74")]
    public interface IAcfTreeNodeService
    {
        event Action<IAcfTreeNode[]> SelectionChanged;

        IAcfTreeNodeType GetNodeType(Guid nodeTypeId);
    }

    public class AcfTreeNodeService : IAcfTreeNodeService
    {
        private readonly Dictionary<Guid, IAcfTreeNodeType> nodeTypes = new Dictionary<Guid, IAcfTreeNodeType>();

        public event Action<IAcfTreeNode[]> SelectionChanged;

        public IAcfTreeNode[] SelectedNodes { get; private set; } = new IAcfTreeNode[0];

        public void RegisterNodeType(Guid nodeTypeId, IAcfTreeNodeType nodeType)
        {
            nodeTypes[nodeTypeId] = nodeType;
            AcfTreeNodeType acfNodeType = nodeType as AcfTreeNodeType;
            if (acfNodeType != null)
            {
                acfNodeType.Service = this;
            }
        }

        public IAcfTreeNodeType GetNodeType(Guid nodeTypeId)
        {
            IAcfTreeNodeType nodeType;
            nodeTypes.TryGetValue(nodeTypeId, out nodeType);
            return nodeType;
        }

        // The registered node types whose nodes go under nodes of the given type.
        public IEnumerable<AcfTreeNodeType> GetChildNodeTypes(Guid parentNodeTypeId)
        {
            return nodeTypes.Values.OfType<AcfTreeNodeType>().Where(t => t.Parents.Contains(parentNodeTypeId)).ToList();
        }

        // Opens the tree of a project: its project node becomes the root, and each node, once
        // created, is initialized and so builds the nodes under it.
        public AcfTreeNode OpenProject(AcfProject project)
        {
            AcfTreeNodeType nodeType = GetNodeType(ISaGRAF.Acf.ProjectType.TreeNodes.NodeTypes.Project) as AcfTreeNodeType;
            AcfTreeNode root = nodeType != null ? nodeType.CreateAcfTreeNode() : new AcfTreeNode();
            root.NodeType = nodeType;
            root.Selection = new AcfSelection { Element = project.CamProject, Library = project.CamProject, CamProject = project.CamProject, Project = project };
            project.RootNode = root;
            PostInit(root);
            return root;
        }

        private static void PostInit(IAcfTreeNode node)
        {
            (node as AcfTreeNode)?.PostInit();
            foreach (IAcfTreeNode child in node.Nodes.ToList())
            {
                PostInit(child);
            }
        }

        public void Select(params IAcfTreeNode[] nodes)
        {
            SelectedNodes = nodes ?? new IAcfTreeNode[0];
            SelectionChanged?.Invoke(SelectedNodes);
        }
    }

    public interface IAcfStyle
    {
        Icon Icon { get; set; }
    }

    public class AcfStyle : IAcfStyle
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Image Image { get; set; }

        public Icon Icon { get; set; }
    }

    // Service types are keyed by their Guid.
    [System.Runtime.InteropServices.Guid("3B3FE1E8-1A12-51E5-922B-C6A95ADE0F8D")]
    public interface IAcfStyleManager
    {
        IAcfStyle GetStyle(Guid styleGuid);

        void RegisterStyle(Guid styleGuid, string name, string description, Image image);

        void RegisterStyle(Guid styleGuid, string name, string description, Icon icon);
    }

    public class AcfStyleManager : IAcfStyleManager
    {
        private readonly Dictionary<Guid, AcfStyle> styles = new Dictionary<Guid, AcfStyle>();

        public IAcfStyle GetStyle(Guid styleGuid)
        {
            AcfStyle style;
            styles.TryGetValue(styleGuid, out style);
            return style;
        }

        public void RegisterStyle(Guid styleGuid, string name, string description, Image image)
        {
            styles[styleGuid] = new AcfStyle { Id = styleGuid, Name = name, Description = description, Image = image };
        }

        public void RegisterStyle(Guid styleGuid, string name, string description, Icon icon)
        {
            styles[styleGuid] = new AcfStyle { Id = styleGuid, Name = name, Description = description, Icon = icon };
        }
    }
}
