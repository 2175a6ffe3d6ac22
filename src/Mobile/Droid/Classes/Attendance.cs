namespace Mobile.Droid.Classes
{
    /// <summary>
    /// One member row of the capture screen's search result.
    /// </summary>
    public class Attendance
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Member_Id { get; set; }
    }
}
