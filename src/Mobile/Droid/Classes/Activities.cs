namespace Mobile.Droid.Classes
{
    /// <summary>
    /// One row of the activity list.
    /// </summary>
    public class Activities
    {
        public int Id { get; set; }
        /// <summary>
        /// The start date as shown, e.g. "Mar 15, 2024".
        /// </summary>
        public string Date_Time { get; set; }
        public int No_of_Attendee { get; set; }
        public string Name { get; set; }
    }
}
