using System;

namespace ISaGRAF.ISaGRAF5
{
    public static class StylesIsa5
    {
        public static System.Guid FBD_Interrupt { get; set; }
        public static System.Guid FBD_Interrupt_Locked { get; set; }
        public static System.Guid FunctionBlocksGroup { get; set; }
        public static System.Guid FunctionsGroup { get; set; }
        public static System.Guid LD_Interrupt { get; set; }
        public static System.Guid LD_Interrupt_Locked { get; set; }
        public static System.Guid ProgramsGroup { get; set; }
        public static System.Guid ST_Interrupt { get; set; }
        public static System.Guid ST_Interrupt_Locked { get; set; }
    }

    public static class Isa5Vsct
    {
        public static System.Guid GuidISa5CmdSet { get; set; }
        public static System.Guid GuidISa5Pkg { get; set; }
    }
}
