/*
 * Adds rename and delete guards to a program node in the project tree and handles marked variables
 * when the program is renamed or deleted. The guards combine the connection's busy flag, whether
 * RMD is in progress, and whether any local variable of the selected element is marked; delete
 * also checks for an interrupt POU. PostInit attaches a VariableEventListener to the node's POU.
 * On rename, a failed guard cleans the project and marked local variables are then unmarked. On
 * delete, a failed guard unmarks variables and cleans the project before the base delete.
 * OptimusProgramNodeType creates these nodes and refreshes restriction state after a paste.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ISaGRAF.Acf.Control;
using ISaGRAF.ISaGRAF5.Nodes;
using SELDALOR.CCWShellUtilities;
using SELDALOR.OrganizerPackage;
using SELDALOR.RunModeDownload;
using FenlevioAutomation.ConnectedComponentsWorkbench;
using FenlevioAutomation.ConnectedComponentsWorkbench.CCWUtilities;
using FenlevioAutomation.ConnectedComponentsWorkbench.DeviceConfigurationPresenterInterface;

namespace SELDALOR.Vsx
{
   
    public class OptimusProgramNode :ProgramNode, INodeStatusQuerier
    {
        private VariableEventListener variableEventListener;

        public bool CanNodeRename()
        {
            // Rename is refused while the connection is busy. During RMD it is allowed only if
            // InnerCanRenameItem agrees; in that case isInRmd is true, so this reduces to having
            // no marked local variable. Outside RMD, rename is allowed.
            if (OptimusNodeUtility.IsCcwBusy())
            {
                return false;
            }

            if (OptimusNodeUtility.IsRmdInProcess() && !InnerCanRenameItem())
            {
                return false;
            }

            return true;
        }

        public bool CanNodeDelete()
        {
            return CanDeleteItem();
        }

        public override void PostInit()
        {
            base.PostInit();
            variableEventListener = new VariableEventListener();
            // The listener is created after the base initialisation and is advised on this node's
            // POU.
            variableEventListener.AdviseVariableEvent(Pou);
        }

        public override void RenameAcfTreeNode(string label)
        {
            base.RenameAcfTreeNode(label);

            // The follow-up work runs only when the node's Caption matches the new label, ignoring
            // case, after the base rename.
            if (String.Compare(label, Caption, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return;
            }

            // With checkRmdInProgress false, the second term of InnerCanRenameItem is always
            // false. The guard then fails exactly when some local variable is marked.
            if (!InnerCanRenameItem(false))
            {
                Micro800Utility.CleanMicro800Project(false);
            }
            UpdateVariableRmdRestrictState();
        }

        internal void UpdateVariableRmdRestrictState()
        {
            // RmdFacade is refreshed only when there were local variables to unmark.
            if (UnmarkVariables())
            {
                RmdFacade.UpdateVariableRmdRestrictState(true, false);
            }
        }
        
        /// <summary>
        /// Returns null when nothing is selected or the selected element provides no variable
        /// collection. Otherwise it returns a new list of the element's variables.
        /// </summary>
        List<IAcfVariable> GetLocalVariables()
        {
            if (Selection == null ||
                Selection.Element == null)
            {
                return null;
            }
            IAcfVariableCollectionProvider variableProvider = Selection.Element as IAcfVariableCollectionProvider;
            if (variableProvider != null)
            {
                return variableProvider.Variables.ToList();
            }
            return null;
        }

        IAcfPou GetAcfPou()
        {
            if (Selection == null ||
                Selection.Element == null)
            {
                return null;
            }
            return Selection.Element as IAcfPou;
        }

        public override bool CanDeleteItem()
        {
            // Delete needs base permission, a connection that is not busy, and InnerCanDeleteItem.
            bool baseCanDelete = base.CanDeleteItem();
            if (OptimusNodeUtility.IsCcwBusy())
            {
                return false;
            }
            return baseCanDelete && InnerCanDeleteItem();
        }

        public override void Delete()
        {
            // The guard is evaluated with the in-progress check off. Marked variables or an
            // interrupt POU trigger unmarking and a project clean before the node is removed.
            if (!InnerCanDeleteItem(false))
            {
                UnmarkVariables();
                Micro800Utility.CleanMicro800Project(false);
            }
            base.Delete();
        }

        protected virtual bool InnerCanRenameItem(bool checkRmdInProgress = true)
        {
            IAcfRmdStatusQuerier querier = RmdFacade.GetRmdStatusQuerier();
            bool isInRmd = querier.IsInRmd();

            // Example: with a marked variable and no RMD, the default argument allows the rename,
            // but false refuses it. With no marked variables, the rename is allowed either way.
            return !RmdFacade.DoesAnyVariableMatched(GetLocalVariables(), VariableUtility.IsMarkedVariable) || 
                     (!isInRmd && checkRmdInProgress);
        }

        protected virtual bool InnerCanDeleteItem(bool checkRmdInProgress = true)
        {
            IAcfRmdStatusQuerier querier = RmdFacade.GetRmdStatusQuerier();
            bool isInRmd = querier.IsInRmd();
            // Unlike rename, the first branch also requires that the selected POU is not an
            // interrupt POU.
            return (!RmdFacade.DoesAnyVariableMatched(GetLocalVariables(), VariableUtility.IsMarkedVariable) &&
                       !RmdFacade.IsInterruptPou(GetAcfPou())) ||
                       (!isInRmd && checkRmdInProgress);
        }

        bool UnmarkVariables()
        {
            List<IAcfVariable> localVariableList = GetLocalVariables();
            // Returns false on a null or empty list, so callers skip follow-up work. Otherwise all
            // local variables are unmarked and it returns true.
            if (localVariableList == null || !localVariableList.Any())
            {
                return false;
            }

            VariableUtility.UnmarkVariable(localVariableList);
            return true;
        }
    }

    [Guid("6727e6bb-fdf9-4cc6-aee7-39a869ed4d38")]
    public class OptimusProgramNodeType : ProgramNodeType
    {
        public override ISaGRAF.Acf.Core.Authoring.AcfTreeNode CreateAcfTreeNode()
        {
            return new OptimusProgramNode();
        }

        protected override void OnParentPaste(ISaGRAF.Acf.Core.Authoring.AcfTreeNode nodeToPaste, ISaGRAF.Acf.Core.DistributedComponents.IAcfPortFactory host, ISaGRAF.Acf.Core.DistributedComponents.IAcfEnvelope envelope)
        {
            base.OnParentPaste(nodeToPaste, host, envelope);
            // Pasting under this node type refreshes variable restriction state after the base
            // paste completes.
            RmdFacade.UpdateVariableRmdRestrictState(true, false);
        }
    }

    public static class OptimusNodeUtility
    {
        public static bool IsRmdInProcess()
        {
            return RmdFacade.GetRmdStatusQuerier().IsInRmd();
        }

        public static bool IsCcwBusy()
        {
            return ConnectionPresenter.Instance.IsBusyProp.GetCurrValue();
        }
    }
}
