/*
 * The prize step for the fire dragon grid, reading each free play's prize by the grid's current
 * play index.
 */
using _Core._Scripts;

namespace Games.WFD2._Scripts
{
    public class WFD_FireDragonPrizeStep : WFD_PrizeStep
    {
        protected override int GetPrize()
        {
            int currentPlay = (modularGrid as WFD_FireDragonGrid).CurrentPlayIndex;
            // Negative prizes are reported as zero, so a prize of -5 returns 0 and 120 returns
            // 120.
            int prize = (modularGrid.currentData as WFD_GridData).WFDfreeplaysData.plays[currentPlay].prize;
            
            if (prize > 0)
            {
                return prize;
            }
            return 0;
        }

        protected override void MoveToNextState()
        {
            // Sets the state to None without ending the ticket.
            modularGrid.CurrentState = GridState.None;
        }

        public void CancelPrize()
        {
            if (prizeDirector)
            {
                // Unsubscribed first, so that stopping cannot reach PrizeAnimationFinished through
                // the stopped event.
                prizeDirector.stopped -= PrizeAnimationFinished;
                prizeDirector.Stop();
            }
        }

        public void ShowTotalPrize(int totalPrize)
        {
            ShowPrize(totalPrize);
        }
    }
}
