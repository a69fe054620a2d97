using System.Collections.Generic;
using LB_Utility.Singletons;

namespace ELLEDEX.InputUtils
{
	/// <summary>
	/// Singleton keeping the stack of controller-map rule sets applied to all players. An exclusive
	/// rule set hides the ones below it; a non-exclusive one is added to the active ones.
	/// </summary>
	public class RewiredControllerManager : MonoBehaviourSingleton<RewiredControllerManager>
	{
		#region Member Fields
		private readonly List<ControllerMapRuleSet> m_liRuleSetStack = new List<ControllerMapRuleSet>();
		// One entry per stack entry: whether that entry was pushed as exclusive.
		private readonly List<bool> m_liRuleSetExclusive = new List<bool>();

		/// <summary>
		/// The pushed rule sets, bottom first.
		/// </summary>
		public IReadOnlyList<ControllerMapRuleSet> liRuleSetStack => m_liRuleSetStack;

		/// <summary>
		/// The rule sets in force, bottom first: the topmost exclusive entry and every entry above
		/// it, or the whole stack when no entry is exclusive.
		/// </summary>
		public IEnumerable<ControllerMapRuleSet> ActiveRuleSets
		{
			get
			{
				int iFirstActive = m_liRuleSetExclusive.LastIndexOf(true);
				for (int i = iFirstActive < 0 ? 0 : iFirstActive; i < m_liRuleSetStack.Count; i++)
				{
					yield return m_liRuleSetStack[i];
				}
			}
		}
		#endregion Member Fields

		#region Member Methods
		/// <summary>
		/// Pushes the rule set for all players. While an exclusive set is the topmost exclusive
		/// entry, the sets below it are not in force.
		/// </summary>
		public void PushControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet, bool _bExclusive = true)
		{
			m_liRuleSetStack.Add(_eRuleSet);
			m_liRuleSetExclusive.Add(_bExclusive);
		}

		/// <summary>
		/// Removes the topmost entry of the rule set from the stack; nothing happens when it was not
		/// pushed.
		/// </summary>
		public void PopControllerMapRuleSetAllPlayers(ControllerMapRuleSet _eRuleSet)
		{
			int iIndex = m_liRuleSetStack.LastIndexOf(_eRuleSet);
			if (iIndex < 0)
				return;

			m_liRuleSetStack.RemoveAt(iIndex);
			m_liRuleSetExclusive.RemoveAt(iIndex);
		}
		#endregion Member Methods
	}
}
