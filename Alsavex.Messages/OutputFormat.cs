/*
 * Output formats for encoding; Dash is the only member and so also the default.
 */
namespace Alsavex.Messages
{
    public enum OutputFormat
    {
        Dash
    }
}
