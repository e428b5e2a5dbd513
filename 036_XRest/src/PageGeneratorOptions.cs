/*
 * Holds page-generation settings, such as ordering, first-page handling and grid size, in one
 * static struct that the whole process shares, next to a three-value GeneratorType enum.
 */
namespace XRest
{
    public class PageGeneratorOptions
    {
        public struct PageGeneratorStruct
        {
            public bool OrderById { get; set; }
            public bool PreservateFirstPage { get; set; }
            public bool BackupFirstPage { get; set; }
            public int BackupPage { get; set; }
            public int NumberOfColumns { get; set; }
            public int NumberOfRows { get; set; }
        }

        public enum GeneratorType
        {
            AUTOPLU,
            AUTOFAMI,
            AUTOFAMIXPLUS
        };

        /// <summary>
        /// Options is a struct, so a local variable read from it is a copy, and changes made to
        /// that copy do not reach the shared settings.
        /// </summary>
        public static PageGeneratorStruct Options = new PageGeneratorStruct();
    }
}
