
/*
 * Declares a callback that returns a program name string for an environment id and an accessory
 * type.
 */
namespace Model
{
    public delegate string GetDemoModeProgramName(int unifiedEnvId, ProgramAccessoryType accessoryType);
}
