// Stand-in for the private Essential SDK: the app only imports the namespace, so one placeholder type.
namespace Essential.Interfaces
{
    public static class Interfaces { }
}
