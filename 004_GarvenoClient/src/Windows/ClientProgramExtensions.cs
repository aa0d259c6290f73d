/*
 * Registers MessageDialog as the program's INotification service, so notifications go to WPF
 * message boxes.
 */
namespace Garveno.Client.Windows
{
    using Garveno.Client.DependencyInjection;

    public static class ClientProgramExtensions
    {
        public static void UseWpf(this ClientProgram clientProgram)
        {
            clientProgram.AddService<INotification, MessageDialog>();
        }
    }
}
