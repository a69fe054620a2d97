using LB_Utility.Unity;
using LB_Utility.Unity.Animation;
using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
	/// <summary>
	/// An animator state machine behavior used to fade out the avatar when they despawn.
	/// </summary>
	public class CharacterDespawnAnimatorSMB : GenericAnimatorStateMachineBehaviour<IAnimatedDespawnBehavior>
	{
		/// <inheritdoc/>
		protected override void Execute(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			//Finish the despawn process.
			m_classInstance.FinishDespawn();
		}
	}
}
