/*
 * Plays an offline game up to BEGIN_GAME by having all three players choose a cop. It then feeds a
 * ChoosePoliceScreen the events a scene would: a PHASE choosePolice event leaves it active, and
 * the events BEGIN_GAME brings deactivate it.
 */
using System;
using Precinct.Tests.Rules;
using UnityEngine;
using Xunit;

namespace Precinct.Tests.Scene {
	public class ChoosePoliceScreenTests {
		[Fact]
		public void PhaseEventOfBeginGameHidesThePicker() {
			var g = new OfflineGame();
			g.Client.Init(OfflineGame.Config);
			// One CHOOSE_POLICE per player of the three-player config, each through the render's
			// command queue.
			foreach(string c in new[] { "CHOOSE_POLICE\\player1\\Horace Sears", "CHOOSE_POLICE\\player2\\Gloria Odell", "CHOOSE_POLICE\\player3\\Yvonne Pierce" }) g.Send(c);

			// Under an inactive parent the screen gets no OnEnable, which would need the whole UI.
			var parent = new GameObject("Gameplay");
			parent.SetActive(false);
			var go = new GameObject("ChoosePolice");
			go.transform.SetParent(parent.transform, false);
			var screen = go.AddComponent<ChoosePoliceScreen>();
			screen.ProcessEvent(new[] { "PHASE", "choosePolice" }, g.Client.GetCurrentState());
			// activeSelf is checked, not activeInHierarchy, because the parent stays inactive
			// throughout.
			Assert.True(screen.gameObject.activeSelf);

			foreach(string ev in g.Send("BEGIN_GAME"))
				screen.ProcessEvent(ev.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries), g.Client.GetCurrentState());
			Assert.False(screen.gameObject.activeSelf);
			// Destroyed immediately, as no frame runs afterwards to carry out a deferred destroy.
			UnityEngine.Object.DestroyImmediate(parent);
		}
	}
}
