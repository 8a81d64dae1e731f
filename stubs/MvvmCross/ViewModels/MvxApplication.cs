// Stand-in for MvvmCross's MvxApplication: the app's start class, whose Initialize registers its services.
namespace MvvmCross.ViewModels
{
    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }
    }
}
