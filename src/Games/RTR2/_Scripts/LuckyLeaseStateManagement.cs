namespace Games.RTR2._Scripts
{
    /// <summary>
    /// The reels' state for the Lucky Lease bonus, kept apart from the main game's.
    /// </summary>
    public class LuckyLeaseStateManagement : StateManagement
    {
        public new static LuckyLeaseStateManagement Instance { get; private set; }

        protected override void Awake()
        {
            Instance = this;
        }
    }
}
