// Stand-in for MvvmCross's logger interface. The app logs through Serilog; two view models only hold a field of this type.
namespace MvvmCross.Logging
{
    public interface IMvxLog
    {
    }
}
