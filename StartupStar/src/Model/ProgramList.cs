namespace StartupStar.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// The body of the recommendation server's upload: the programs not sent before.
    /// </summary>
    public class ProgramList
    {
        public List<MyProgram> programs = new List<MyProgram>();
    }
}
