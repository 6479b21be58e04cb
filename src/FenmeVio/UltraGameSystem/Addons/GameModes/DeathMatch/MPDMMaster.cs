/*
 * Deathmatch variant of the match master: enabling it turns the scoreboard on and disabling turns
 * it off, while a freeze shows the score and an unfreeze hides it again.
 */
using FenmeVio.UltraGameSystem.Addons.GameModes.UI;
using Unity.Netcode;
using UnityEngine;

namespace FenmeVio.UltraGameSystem.Addons.GameModes.DeathMatch
{
	public class MPDMMaster : Master.MPMaster
	{
		public override void OnEnable()
		{
			base.OnEnable();
			
			//スコアボードを使う - Use Scoreboard
			MPScoreBoard.UseScoreBoard = true;
		}

		public override void OnDisable()
		{
			base.OnDisable();
			
			//スコアボードを使わない - Do not use scoreboard
			MPScoreBoard.UseScoreBoard = false;
		}
		public override void ReceiveFreezeRpc()
		{
			base.ReceiveFreezeRpc();
			
			//スコアを表示する - Show score
			MPScoreBoard.ShowScore = true;
		}
	
		public override void ReceiveUnFreezeRpc()
		{
			base.ReceiveUnFreezeRpc();
			//スコアを隠す - Hide score
			MPScoreBoard.ShowScore = false;
		}
	}
}
