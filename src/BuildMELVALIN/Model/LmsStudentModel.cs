/*
 * Holds one Student row as four settable properties and has no logic of its own.
 */
namespace BuildMELVALIN.Model
{
    /// <summary>
    /// 学员（Student 表的一行）
    /// </summary>
    public class LmsStudentModel
    {
        public int S_ID { get; set; }
        public string S_Name { get; set; }
        public string S_PassWord { get; set; }
        public string S_RealName { get; set; }
    }
}
