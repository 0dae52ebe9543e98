/*
 * Pairs a Name with a CI string. There is no parameterless constructor, so both values must be
 * given on creation, and both stay settable afterwards.
 */
namespace Evdevio.Models
{
    public class Language
    {
        public Language(string name, string ci)
        {
            Name = name;
            CI = ci;
        }
        public string Name { get; set; }
        public string CI { get; set; }
    }
}
