/*
 * Internal enum whose ordinals match ProductInformationProject, so Sy = 1 like Sydney.
 */
namespace Model
{
    enum ProjectToken
    {
        None,
        Sy,
        Lo,
        Mi,
        Ph,
        Be,
        Da,
        Lx,
        Re,
        De,
        Bo,
        Li,
        Wo
    }
}
