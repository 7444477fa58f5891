/*
 * Plays grid data from WFD2GridDataTests.Read on a WFD grid that is addressed through its
 * framework type, AbstractGrid. The tests set the grid's state by hand and then check which state
 * it moves to.
 */
using System.Collections.Generic;
using System.Reflection;
using _Core._Scripts;
using Games.WFD2._Scripts;
using UnityEngine;
using Xunit;

namespace Program.Tests.WFD2
{
    /// <summary>The WFD grid as a framework grid on a GameObject, playing the grid data it is given.</summary>
    public class WFD2GridTests
    {
        [Fact]
        public void PlayGoesThroughAnticipationOnlyWhenThePlayAsksForIt()
        {
            var anticipated = WFD2GridDataTests.Read("{\"symbols\":" + WFD2GridDataTests.Row3 + ",\"gameplay\":{\"anticipation\":true}}");
            var plain = WFD2GridDataTests.Read("{\"symbols\":" + WFD2GridDataTests.Row3 + "}");
            // The grid is held as AbstractGrid so that PlayWithData runs through the framework
            // type.
            AbstractGrid asFramework = new GameObject("WFD_ModularGrid").AddComponent<WFD_ModularGrid>();
            var grid = (WFD_ModularGrid)asFramework;
            var changes = new List<(GridState now, GridState before)>();
            grid.EvtStateChanged += (now, before) => changes.Add((now, before));

            asFramework.PlayWithData(anticipated);
            grid.CurrentState = GridState.Anticipation;
            asFramework.PlayWithData(plain);

            // Exactly two transitions are recorded: into Anticipation from None, then into Reveal
            // from Anticipation.
            Assert.Equal(new[] { (GridState.Anticipation, GridState.None), (GridState.Reveal, GridState.Anticipation) }, changes);
            Object.Destroy(grid.gameObject);
        }

        [Fact]
        public void PrizeStepWithoutADirectorMovesAWonPrizeOnToTheLineLoop()
        {
            // This play has no prizes, but the ticket's total prize of 30 still makes the result a
            // win.
            var won = WFD2GridDataTests.Read("{\"symbols\":" + WFD2GridDataTests.Row3 + "}");
            AbstractGrid asFramework = new GameObject("WFD_ModularGrid").AddComponent<WFD_ModularGrid>();
            var grid = (WFD_ModularGrid)asFramework;
            var step = new GameObject("WFD_PrizeStep").AddComponent<WFD_PrizeStep>();
            // Points the step's private grid field at this grid, then runs its Start by hand so
            // the step is wired up before the grid plays.
            typeof(WFD_BaseModularGridPrize).GetField("modularGrid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(step, grid);
            typeof(WFD_BaseModularGridPrize).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(step, null);

            asFramework.PlayWithData(won);
            grid.CurrentState = GridState.Prize;

            Assert.Equal(30, won.totalPrize);
            // Once the grid is set to Prize, the step moves it on to WinLineLoop.
            Assert.Equal(GridState.WinLineLoop, grid.CurrentState);
            Object.DestroyImmediate(step.gameObject);
            Object.DestroyImmediate(grid.gameObject);
        }
    }
}
