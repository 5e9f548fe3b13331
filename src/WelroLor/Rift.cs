/*
 * Holds one rift's war-effort target, its time windows and the player's three best scores.
 * SetRandomValues fills these fields from a seedable generator, then feeds three scores through
 * UpdatePlayerScore, which keeps the scores sorted high to low with their total in
 * PlayerBestScoresSum. The last two members format the target and progress as text.
 */
namespace WelroLor
{
    public class Rift
    {
        public int WarEffortQuantity = 4;
        public int WarEffortValue;
        public int WarEffortQuality;
        public GearType WarEffortGearType = GearType.Boots;
        public GearElement WarEffortElement = GearElement.Fire;

        public WarEffortState State;

        public System.DateTime RiftStart = System.DateTime.MinValue;
        public System.DateTime RiftEnd = System.DateTime.MinValue;

        public System.DateTime WarEffortStart = System.DateTime.MinValue;
        public System.DateTime WarEffortEnd = System.DateTime.MinValue;
        public System.DateTime WarEffortEndColdDown = System.DateTime.MinValue;

        public int[] PlayerBestScores = new int[3];
        public int PlayerBestScoresSum;

        public Rift()
        {
        }

        /// <summary>
        /// A seed of -1 uses a time-seeded generator; any other seed repeats the same draws, though
        /// the times still shift with the current clock.
        /// </summary>
        public void SetRandomValues(int seed = -1)
        {
            System.Random rnd = (seed == -1) ? new System.Random() : new System.Random(seed);

            WarEffortValue = rnd.Next()%10;
            // Quantity is Value plus 1 to 10, so it always exceeds Value and the percentage stays
            // below 100%: Value 3 with a draw of 6 gives Quantity 10, i.e. 30%.
            WarEffortQuantity = WarEffortValue + rnd.Next()%10 + 1;
            WarEffortQuality = rnd.Next()%4;
            WarEffortGearType = (GearType)(rnd.Next()%16); // %16 because we don't count weapons. We have to remove or skip the "Weapons" option.
            if (WarEffortGearType == GearType.WEAPONS) {
                WarEffortGearType = GearType.Max;
            }
            WarEffortElement = (GearElement)(rnd.Next()%5);

            RiftStart = System.DateTime.Now.AddDays(-2 + rnd.NextDouble()*4);
            RiftEnd = RiftStart.AddDays(2);

            PlayerBestScoresSum = rnd.Next()%1000;

            // Started 24 hours ago, the window closed 20 hours ago and its cooldown 8 hours ago;
            // started 9 hours ago, it is in cooldown for 7 more hours; started 1 hour ago, it
            // stays open 3 more hours.
            switch (rnd.Next()%3) {
                case 0:
                    WarEffortStart = System.DateTime.Now.AddHours(-24);
                    break;
                case 1:
                    WarEffortStart = System.DateTime.Now.AddHours(-9);
                    break;
                case 2:
                    WarEffortStart = System.DateTime.Now.AddHours(-1);
                    break;
            }

            WarEffortEnd = WarEffortStart.AddHours(4);
            WarEffortEndColdDown = WarEffortEnd.AddHours(12);

            UpdatePlayerScore(rnd.Next()%100);
            UpdatePlayerScore(rnd.Next()%100);
            UpdatePlayerScore(rnd.Next()%100);
        }

        /// <summary>
        /// Index 2 holds the lowest best score because the array is kept sorted. Example: [50, 30,
        /// 10] with 20 becomes [50, 30, 20], sum 100; a 5 leaves it unchanged.
        /// </summary>
        public void UpdatePlayerScore(int newScore)
        {
            int currentScore = PlayerBestScores[2];
            PlayerBestScores[2] = System.Math.Max(PlayerBestScores[2], newScore);
            
            PlayerBestScores = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderByDescending(PlayerBestScores, c => c)); 

            PlayerBestScoresSum = System.Linq.Enumerable.Sum(PlayerBestScores);
        }

        /// <summary>
        /// Example: quantity 7, Fire, Boots, quality 2 gives "7 Fire Boots Level 2"; GearType.Max
        /// shows as "Gear".
        /// </summary>
        public string WarEffortGeartTypeAsText {
            get {
                string WarEffortGearTypeText = (WarEffortGearType == GearType.Max)
                                                   ? "Gear"
                                                   : WarEffortGearType.ToString();
                string WarEffortElementText = (WarEffortElement == GearElement.Count)
                                                  ? System.String.Empty
                                                  : WarEffortElement.ToString();
                return System.String.Format("{0} {1} {2} Level {3}", WarEffortQuantity, WarEffortElementText, WarEffortGearTypeText, WarEffortQuality);
            }
        }

        /// <summary>
        /// inc previews extra contributions. Example: value 3, inc 1, quantity 7 gives 400/7, shown
        /// as "57.14%" with the current culture's decimal separator.
        /// </summary>
        public string GetWarEffortPercent(int inc = 0)
        {
            return System.String.Format("{0:0.##}%", (WarEffortValue + inc) * 100.0 / WarEffortQuantity);
        }
    }
}
