/*
 * Stores one day of access timing as 48 slots named for the half-hours from 00:00 to 23:59, each
 * holding a Schedule_Status, and converts between those slots and a pattern string.
 * TimepatternString appends every slot's numeric value in order from h00_00_29 to h23_30_59, and
 * convertToTimeSchedule reads a string back one character per slot in the same order. Pattern
 * index i belongs to hour i/2, its first half when i is even and its second half when odd, e.g.
 * index 17 is h08_30_59. AccessRight holds eight of these and calls the two methods when it loads
 * rows and when it produces them.
 */
namespace DRADEREX.API
{
    /// <summary>
    /// A new instance has every slot at default(Schedule_Status), the enum's zero value, which need
    /// not be DISABLE; only convertToTimeSchedule or the setters change that.
    /// </summary>
    public class TimeSchedule
    {
        //if status is anything other than '1' it is considered as disable
        public Schedule_Status h00_00_29 { get; set; }
        /// <summary>
        /// Index 1 of the pattern; each following property is the next index, two per hour.
        /// </summary>
        public Schedule_Status h00_30_59 { get; set; }
        public Schedule_Status h01_00_29 { get; set; }
        public Schedule_Status h01_30_59 { get; set; }
        public Schedule_Status h02_00_29 { get; set; }
        public Schedule_Status h02_30_59 { get; set; }
        public Schedule_Status h03_00_29 { get; set; }
        public Schedule_Status h03_30_59 { get; set; }
        public Schedule_Status h04_00_29 { get; set; }
        public Schedule_Status h04_30_59 { get; set; }
        public Schedule_Status h05_00_29 { get; set; }
        public Schedule_Status h05_30_59 { get; set; }
        public Schedule_Status h06_00_29 { get; set; }
        public Schedule_Status h06_30_59 { get; set; }
        public Schedule_Status h07_00_29 { get; set; }
        public Schedule_Status h07_30_59 { get; set; }
        public Schedule_Status h08_00_29 { get; set; }
        public Schedule_Status h08_30_59 { get; set; }
        public Schedule_Status h09_00_29 { get; set; }
        public Schedule_Status h09_30_59 { get; set; }
        public Schedule_Status h10_00_29 { get; set; }
        public Schedule_Status h10_30_59 { get; set; }
        public Schedule_Status h11_00_29 { get; set; }
        public Schedule_Status h11_30_59 { get; set; }
        /// <summary>
        /// Index 24, which is 12 × 2, the first slot of the second half of the list.
        /// </summary>
        public Schedule_Status h12_00_29 { get; set; }
        public Schedule_Status h12_30_59 { get; set; }
        public Schedule_Status h13_00_29 { get; set; }
        public Schedule_Status h13_30_59 { get; set; }
        public Schedule_Status h14_00_29 { get; set; }
        public Schedule_Status h14_30_59 { get; set; }
        public Schedule_Status h15_00_29 { get; set; }
        public Schedule_Status h15_30_59 { get; set; }
        public Schedule_Status h16_00_29 { get; set; }
        public Schedule_Status h16_30_59 { get; set; }
        public Schedule_Status h17_00_29 { get; set; }
        public Schedule_Status h17_30_59 { get; set; }
        public Schedule_Status h18_00_29 { get; set; }
        public Schedule_Status h18_30_59 { get; set; }
        public Schedule_Status h19_00_29 { get; set; }
        public Schedule_Status h19_30_59 { get; set; }
        public Schedule_Status h20_00_29 { get; set; }
        public Schedule_Status h20_30_59 { get; set; }
        public Schedule_Status h21_00_29 { get; set; }
        public Schedule_Status h21_30_59 { get; set; }
        public Schedule_Status h22_00_29 { get; set; }
        public Schedule_Status h22_30_59 { get; set; }
        public Schedule_Status h23_00_29 { get; set; }
        /// <summary>
        /// Index 47, the last slot; pattern characters after it are ignored when a pattern is
        /// loaded.
        /// </summary>
        public Schedule_Status h23_30_59 { get; set; }

        /// <summary>
        /// The order of the appends matches the case numbers in convertToTimeSchedule, so position
        /// n of the result is read back by case n. Each slot adds the decimal text of its enum
        /// value, so the result is 48 characters long only while every value prints as one digit,
        /// which position-based reading depends on.
        /// </summary>
        public string TimepatternString()
        {
            //start constructing the string
            //start at H00_00_29 first character
            //insert the string position value casted to integet after converting
            //to string and trimming it

            string tPattern = "";
            // The cast gives the status's underlying number, not its name, so an enabled slot is
            // read back as enabled only if that number prints as "1".
            tPattern += ((int) h00_00_29).ToString().Trim();
            tPattern += ((int)h00_30_59).ToString().Trim();
            tPattern += ((int)h01_00_29).ToString().Trim();
            tPattern += ((int)h01_30_59).ToString().Trim();
            tPattern += ((int)h02_00_29).ToString().Trim();
            tPattern += ((int)h02_30_59).ToString().Trim();
            tPattern += ((int)h03_00_29).ToString().Trim();
            tPattern += ((int)h03_30_59).ToString().Trim();
            tPattern += ((int)h04_00_29).ToString().Trim();
            tPattern += ((int)h04_30_59).ToString().Trim();
            tPattern += ((int)h05_00_29).ToString().Trim();
            tPattern += ((int)h05_30_59).ToString().Trim();
            tPattern += ((int)h06_00_29).ToString().Trim();
            tPattern += ((int)h06_30_59).ToString().Trim();
            tPattern += ((int)h07_00_29).ToString().Trim();
            tPattern += ((int)h07_30_59).ToString().Trim();
            tPattern += ((int)h08_00_29).ToString().Trim();
            tPattern += ((int)h08_30_59).ToString().Trim();
            tPattern += ((int)h09_00_29).ToString().Trim();
            tPattern += ((int)h09_30_59).ToString().Trim();
            tPattern += ((int)h10_00_29).ToString().Trim();
            tPattern += ((int)h10_30_59).ToString().Trim();
            tPattern += ((int)h11_00_29).ToString().Trim();
            tPattern += ((int)h11_30_59).ToString().Trim();
            // Position 24 of the result, the first slot of hour 12.
            tPattern += ((int)h12_00_29).ToString().Trim();
            tPattern += ((int)h12_30_59).ToString().Trim();
            tPattern += ((int)h13_00_29).ToString().Trim();
            tPattern += ((int)h13_30_59).ToString().Trim();
            tPattern += ((int)h14_00_29).ToString().Trim();
            tPattern += ((int)h14_30_59).ToString().Trim();
            tPattern += ((int)h15_00_29).ToString().Trim();
            tPattern += ((int)h15_30_59).ToString().Trim();
            tPattern += ((int)h16_00_29).ToString().Trim();
            tPattern += ((int)h16_30_59).ToString().Trim();
            tPattern += ((int)h17_00_29).ToString().Trim();
            tPattern += ((int)h17_30_59).ToString().Trim();
            tPattern += ((int)h18_00_29).ToString().Trim();
            tPattern += ((int)h18_30_59).ToString().Trim();
            tPattern += ((int)h19_00_29).ToString().Trim();
            tPattern += ((int)h19_30_59).ToString().Trim();
            tPattern += ((int)h20_00_29).ToString().Trim();
            tPattern += ((int)h20_30_59).ToString().Trim();
            tPattern += ((int)h21_00_29).ToString().Trim();
            tPattern += ((int)h21_30_59).ToString().Trim();
            tPattern += ((int)h22_00_29).ToString().Trim();
            tPattern += ((int)h22_30_59).ToString().Trim();
            tPattern += ((int)h23_00_29).ToString().Trim();
            // Position 47; the result is the plain concatenation in property order, with no
            // separators.
            tPattern += ((int)h23_30_59).ToString().Trim();

            // Builds a new string on each call and leaves the slots unchanged.
            return tPattern;
        }

        /// <summary>
        /// Only characters present are applied: an empty string changes nothing, and a short one
        /// such as "111" sets indices 0 to 2 and keeps every other slot as it was; a null argument
        /// throws when Length is read.
        /// </summary>
        public void convertToTimeSchedule(string pTimePattern)
        {
            //now assign corresponfing properties with parsed values
            for (int i = 0; i < pTimePattern.Length; i++)
            {
                // Every character other than '1', including '0', spaces or letters, becomes
                // DISABLE; invalid characters raise no error.
                Schedule_Status stat = Schedule_Status.DISABLE;
                if (pTimePattern[i] == '1')
                {
                    stat = Schedule_Status.ENABLE;
                }
                // Index i selects hour i/2 and its half by parity, e.g. i = 9 gives 9/2 = 4 and is
                // odd, so it sets h04_30_59.
                switch (i)
                    {
                        // Index 0 is the first character of the pattern.
                        case 0:
                            {
                                h00_00_29 = stat;
                                break;
                            }
                        case 1:
                            {
                                h00_30_59 = stat;
                                break;
                            }
                        case 2:
                            {
                                h01_00_29 = stat;
                                break;
                            }
                        case 3:
                            {
                                h01_30_59 = stat;
                                break;
                            }
                        case 4:
                            {
                                h02_00_29 = stat;
                                break;
                            }
                        case 5:
                            {
                                h02_30_59 = stat;
                                break;
                            }
                        case 6:
                            {
                                h03_00_29 = stat;
                                break;
                            }
                        case 7:
                            {
                                h03_30_59 = stat;
                                break;
                            }
                        case 8:
                            {
                                h04_00_29 = stat;
                                break;
                            }
                        case 9:
                            {
                                h04_30_59 = stat;
                                break;
                            }
                        case 10:
                            {
                                h05_00_29 = stat;
                                break;
                            }
                        case 11:
                            {
                                h05_30_59 = stat;
                                break;
                            }
                        case 12:
                            {
                                h06_00_29 = stat;
                                break;
                            }
                        case 13:
                            {
                                h06_30_59 = stat;
                                break;
                            }
                        case 14:
                            {
                                h07_00_29 = stat;
                                break;
                            }
                        case 15:
                            {
                                h07_30_59 = stat;
                                break;
                            }
                        case 16:
                            {
                                // i = 16: 16/2 = 8 and even, so the first half of hour 08.
                                h08_00_29 = stat;
                                break;
                            }
                        case 17:
                            {
                                h08_30_59 = stat;
                                break;
                            }
                        case 18:
                            {
                                h09_00_29 = stat;
                                break;
                            }
                        case 19:
                            {
                                h09_30_59 = stat;
                                break;
                            }
                        case 20:
                            {
                                h10_00_29 = stat;
                                break;
                            }
                        case 21:
                            {
                                h10_30_59 = stat;
                                break;
                            }
                        case 22:
                            {
                                h11_00_29 = stat;
                                break;
                            }
                        case 23:
                            {
                                h11_30_59 = stat;
                                break;
                            }
                        case 24:
                            {
                                // i = 24, the midpoint of the 48 slots.
                                h12_00_29 = stat;
                                break;
                            }
                        case 25:
                            {
                                h12_30_59 = stat;
                                break;
                            }
                        case 26:
                            {
                                h13_00_29 = stat;
                                break;
                            }
                        case 27:
                            {
                                h13_30_59 = stat;
                                break;
                            }
                        case 28:
                            {
                                h14_00_29 = stat;
                                break;
                            }
                        case 29:
                            {
                                h14_30_59 = stat;
                                break;
                            }
                        case 30:
                            {
                                h15_00_29 = stat;
                                break;
                            }
                        case 31:
                            {
                                h15_30_59 = stat;
                                break;
                            }
                        case 32:
                            {
                                h16_00_29 = stat;
                                break;
                            }
                        case 33:
                            {
                                h16_30_59 = stat;
                                break;
                            }
                        case 34:
                            {
                                h17_00_29 = stat;
                                break;
                            }
                        case 35:
                            {
                                h17_30_59 = stat;
                                break;
                            }
                        case 36:
                            {
                                h18_00_29 = stat;
                                break;
                            }
                        case 37:
                            {
                                h18_30_59 = stat;
                                break;
                            }
                        case 38:
                            {
                                h19_00_29 = stat;
                                break;
                            }
                        case 39:
                            {
                                h19_30_59 = stat;
                                break;
                            }
                        case 40:
                            {
                                h20_00_29 = stat;
                                break;
                            }
                        case 41:
                            {
                                h20_30_59 = stat;
                                break;
                            }
                        case 42:
                            {
                                h21_00_29 = stat;
                                break;
                            }
                        case 43:
                            {
                                h21_30_59 = stat;
                                break;
                            }
                        case 44:
                            {
                                h22_00_29 = stat;
                                break;
                            }
                        case 45:
                            {
                                h22_30_59 = stat;
                                break;
                            }
                        case 46:
                            {
                                h23_00_29 = stat;
                                break;
                            }
                        case 47:
                            {
                                // i = 47, the final slot; a 48-character pattern sets every slot
                                // exactly once.
                                h23_30_59 = stat;
                                break;
                            }
                        // Indices 48 and above land here and are dropped, so a 50-character
                        // pattern still changes only the first 48 slots.
                        default:
                            {
                                break;
                            }
                    }
                }
            }
    }
}
