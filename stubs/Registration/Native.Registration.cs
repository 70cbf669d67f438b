// Stand-in for the maker's registration (licence and trial) library, which can't be had here.
// It is compiled into the program as the part of Native that holds CheckRegistration, and it
// always refuses: the program closes right after its main window has loaded.
namespace DiskStat
{
    public static partial class Native
    {
        public static void CheckRegistration(ref Registrationdata data)
        {
            data.pbCanContinue = false;
        }
    }
}
