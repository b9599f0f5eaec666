// Stand-in for the import/export (copy, paste and file port) layer (ISaGRAF.Acf.Core.DistributedComponents): envelopes of elements with annexed data, sessions and the file-system port base, all in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ISaGRAF.Acf.Control;
using ISaGRAF.Acf.Core.Authoring;
using SELDALOR.Framework.Types;

namespace ISaGRAF.Acf.Core.DistributedComponents
{
    public interface IAcfAnnexedData
    {
        // Id of the service (port) that wrote the data.
        Guid ServiceID { get; }

        void SetData(IFormatter formatter, object graph);

        object GetData(IFormatter formatter);
    }

    // Annexed data kept as the bytes the formatter wrote.
    public class AcfAnnexedData : IAcfAnnexedData
    {
        private byte[] data;

        public AcfAnnexedData(Guid serviceId)
        {
            ServiceID = serviceId;
        }

        public Guid ServiceID { get; }

        public void SetData(IFormatter formatter, object graph)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, graph);
                data = stream.ToArray();
            }
        }

        public object GetData(IFormatter formatter)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(data))
            {
                return formatter.Deserialize(stream);
            }
        }
    }

    public interface IAcfEnvelope
    {
        IEnumerable<IAcfElement> GetRootElements();

        IEnumerable<IAcfAnnexedData> GetAnnexedData(IAcfElement element);

        IAcfAnnexedData CreateAnnexedData(Guid serviceId);

        void AddAnnexedData(IAcfElement element, IAcfAnnexedData data);
    }

    public class AcfEnvelope : IAcfEnvelope
    {
        private readonly Dictionary<IAcfElement, List<IAcfAnnexedData>> annexed = new Dictionary<IAcfElement, List<IAcfAnnexedData>>();

        public List<IAcfElement> RootElements { get; } = new List<IAcfElement>();

        public IEnumerable<IAcfElement> GetRootElements()
        {
            return RootElements;
        }

        public IEnumerable<IAcfAnnexedData> GetAnnexedData(IAcfElement element)
        {
            List<IAcfAnnexedData> list;
            return annexed.TryGetValue(element, out list) ? list : Enumerable.Empty<IAcfAnnexedData>();
        }

        public IAcfAnnexedData CreateAnnexedData(Guid serviceId)
        {
            return new AcfAnnexedData(serviceId);
        }

        public void AddAnnexedData(IAcfElement element, IAcfAnnexedData data)
        {
            List<IAcfAnnexedData> list;
            if (!annexed.TryGetValue(element, out list))
            {
                list = new List<IAcfAnnexedData>();
                annexed.Add(element, list);
            }

            list.Add(data);
        }
    }

    public interface IAcfExportSession
    {
        IAcfEnvelope Envelope { get; }

        void Export(IAcfElement element);
    }

    // Exporting puts the element into the session's envelope.
    public class AcfExportSession : IAcfExportSession
    {
        private readonly AcfEnvelope envelope = new AcfEnvelope();

        public IAcfEnvelope Envelope
        {
            get { return envelope; }
        }

        public void Export(IAcfElement element)
        {
            envelope.RootElements.Add(element);
        }
    }

    // The owner an import goes under, and the elements imported into it.
    public class AcfOwnerParameters
    {
        public AcfOwnerParameters(IAcfElement owner)
        {
            Owner = owner;
        }

        public IAcfElement Owner { get; }

        public List<IAcfElement> ImportedElements { get; } = new List<IAcfElement>();
    }

    public interface IAcfImportSession
    {
        IAcfEnvelope Envelope { get; }

        AcfOwnerParameters AddOwnerParameters(IAcfElement owner);

        void ImportParameterized();
    }

    // Importing adds each listed element to its owner (the envelope holds the exported elements
    // themselves, so one already there stays once).
    public class AcfImportSession : IAcfImportSession
    {
        private readonly List<AcfOwnerParameters> owners = new List<AcfOwnerParameters>();

        public AcfImportSession(IAcfEnvelope envelope)
        {
            Envelope = envelope;
        }

        public IAcfEnvelope Envelope { get; }

        public AcfOwnerParameters AddOwnerParameters(IAcfElement owner)
        {
            AcfOwnerParameters parameters = new AcfOwnerParameters(owner);
            owners.Add(parameters);
            return parameters;
        }

        public void ImportParameterized()
        {
            foreach (AcfOwnerParameters parameters in owners)
            {
                foreach (IAcfElement element in parameters.ImportedElements)
                {
                    element.Parent = parameters.Owner;
                    if (parameters.Owner is IAcfConfigurationCollectionProvider configurations && element is IAcfConfiguration configuration && !configurations.Configurations.Contains(configuration))
                    {
                        configurations.Configurations.Add(configuration);
                    }
                    else if (parameters.Owner is IAcfResourceCollectionProvider resources && element is IAcfResource resource && !resources.Resources.Contains(resource))
                    {
                        resources.Resources.Add(resource);
                    }
                    else if (parameters.Owner is IAcfPouCollectionProvider pous && element is IAcfPou pou && !pous.Pous.Contains(pou))
                    {
                        pous.Pous.Add(pou);
                    }
                }
            }
        }
    }

    public interface IAcfPortFactory
    {
        IAcfImportSession CreateImportSession(IAcfEnvelope envelope);
    }

    public class AcfPortFactory : IAcfPortFactory
    {
        public IAcfImportSession CreateImportSession(IAcfEnvelope envelope)
        {
            return new AcfImportSession(envelope);
        }
    }

    public interface IAcfExtendedProjectInfo
    {
        void SyncronizeElements();
    }

    // Project data held by a port: the elements of the project as of the last synchronization.
    public class AcfExtendedProjectInfo : IAcfExtendedProjectInfo
    {
        private readonly Func<IEnumerable<IAcfElement>> readElements;

        public AcfExtendedProjectInfo(IAcfProject project, Func<IEnumerable<IAcfElement>> readElements)
        {
            Project = project;
            this.readElements = readElements;
            SyncronizeElements();
        }

        public IAcfProject Project { get; }

        public List<IAcfElement> Elements { get; } = new List<IAcfElement>();

        public void SyncronizeElements()
        {
            Elements.Clear();
            Elements.AddRange(readElements());
        }
    }

    // Base of the ports that store extra (annexed) data with the project's elements.
    public class AcfFileSystemPort
    {
        private readonly Dictionary<IAcfCamProject, AcfExtendedProjectInfo> projects = new Dictionary<IAcfCamProject, AcfExtendedProjectInfo>();

        public AcfFileSystemPort(IServiceProvider provider)
        {
            Provider = provider;
        }

        public IServiceProvider Provider { get; }

        public virtual string BaseFolderName
        {
            get { return string.Empty; }
        }

        public void AddProject(IAcfProject acfProject)
        {
            RegisterProject(acfProject);
        }

        public void ExportAnnexedData(IAcfExportSession exportSession, IAcfElement element)
        {
            ExportAnnexedDataCore(GetProjectInfo(element?.Root as IAcfCamProject), exportSession, element);
        }

        public void ImportAnnexedData(IAcfImportSession importSession, IAcfElement element, IAcfElement owner)
        {
            ImportAnnexedDataCore(GetProjectInfo(owner?.Root as IAcfCamProject), importSession, element, owner);
        }

        // The project must have been registered; otherwise null.
        protected IAcfExtendedProjectInfo GetProjectInfo(IAcfCamProject camProject)
        {
            AcfExtendedProjectInfo info;
            if (camProject != null && projects.TryGetValue(camProject, out info))
            {
                return info;
            }

            return null;
        }

        // The project element and everything below it (configurations, resources, POUs and
        // variables).
        protected IEnumerable<IAcfElement> IterateStrongElements(IAcfCamProject camProject)
        {
            List<IAcfElement> elements = new List<IAcfElement>();
            if (camProject != null)
            {
                Collect(camProject, elements);
            }

            return elements;
        }

        protected virtual void RegisterProject(IAcfProject acfProject)
        {
            IAcfCamProject camProject = acfProject.CamProject;
            projects[camProject] = new AcfExtendedProjectInfo(acfProject, () => IterateStrongElements(camProject));
        }

        protected virtual void ExportAnnexedDataCore(IAcfExtendedProjectInfo projectInfo, IAcfExportSession exportSession, IAcfElement element)
        {
        }

        protected virtual void ImportAnnexedDataCore(IAcfExtendedProjectInfo projectInfo, IAcfImportSession importSession, IAcfElement element, IAcfElement owner)
        {
        }

        private static void Collect(IAcfElement element, List<IAcfElement> elements)
        {
            elements.Add(element);
            IEnumerable<IAcfElement> children = Enumerable.Empty<IAcfElement>();
            if (element is IAcfConfigurationCollectionProvider configurations)
            {
                children = children.Concat(configurations.Configurations);
            }

            if (element is IAcfResourceCollectionProvider resources)
            {
                children = children.Concat(resources.Resources);
            }

            if (element is IAcfPouCollectionProvider pous)
            {
                children = children.Concat(pous.Pous);
            }

            if (element is IAcfVariableCollectionProvider variables)
            {
                children = children.Concat(variables.Variables);
            }

            foreach (IAcfElement child in children.ToList())
            {
                Collect(child, elements);
            }
        }
    }

    public static class AcfUtil
    {
        // Removes the configuration from the collection of its parent element.
        public static ISaGRAF_RESULT RemoveConfiguration(IAcfConfiguration acfCurrentConfig)
        {
            IAcfConfigurationCollectionProvider owner = acfCurrentConfig?.Parent as IAcfConfigurationCollectionProvider;
            if (owner != null && owner.Configurations.Remove(acfCurrentConfig))
            {
                return ISaGRAF_RESULT.ok;
            }

            return ISaGRAF_RESULT.error;
        }
    }
}
