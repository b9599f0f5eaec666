// Stand-in for the ISaGRAF 5 package constants (ISaGRAF.ISaGRAF5): the style ids of the tree images and the package / command-set ids.
using System;

namespace ISaGRAF.ISaGRAF5
{
    public static class StylesIsa5
    {
        public static readonly Guid ProgramsGroup = new Guid("ad34d8bc-4954-4ed0-8e0e-4e1b2018c274");
        public static readonly Guid FunctionsGroup = new Guid("1c9ca78e-488a-4bf1-9a82-bdfc7021c38c");
        public static readonly Guid FunctionBlocksGroup = new Guid("d166de58-c854-4fb4-b604-a2a3c92d81c2");
        public static readonly Guid LD_Interrupt = new Guid("cbef379e-0bbf-45f1-8760-d32a80ff39f6");
        public static readonly Guid LD_Interrupt_Locked = new Guid("40ff6aa2-3bda-4252-aabb-5ae0118f25e2");
        public static readonly Guid ST_Interrupt = new Guid("25415b07-fb9b-4e69-b738-f9884668ddcd");
        public static readonly Guid ST_Interrupt_Locked = new Guid("02996d14-ed3a-4705-97df-879e1902a0ba");
        public static readonly Guid FBD_Interrupt = new Guid("0114863e-a903-4e74-91aa-21ac3d6edd0f");
        public static readonly Guid FBD_Interrupt_Locked = new Guid("7b46f6ae-b374-4183-b7d7-b17a5262e043");
    }

    public static class Isa5Vsct
    {
        public static readonly Guid GuidISa5Pkg = new Guid("f4c89ad4-9cf7-4d3c-9355-6c1fd7483cf8");
        public static readonly Guid GuidISa5CmdSet = new Guid("043d7f83-5605-4e1f-a938-47bbce323d48");
    }
}
