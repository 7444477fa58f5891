/*
 * Immutable values for one cash rollup: the cash lerp endpoints, the win amount whose sign chooses
 * the animated path, the louder-clip flag, and the play id sent on interruption.
 */
using System;

public struct LayoutRollupData
{
    public readonly int startCash;
    public readonly int targetCash;
    public readonly int totalWinAmount;
    public readonly bool louderAndLonger;
    public readonly Guid playID;

    public LayoutRollupData(int startCash, int targetCash, int totalWinAmount, bool louderAndLonger, Guid playID)
    {
        this.startCash = startCash;
        this.targetCash = targetCash;
        this.totalWinAmount = totalWinAmount;
        this.louderAndLonger = louderAndLonger;
        this.playID = playID;
    }
}
