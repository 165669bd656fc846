//The start: does the messaging host's part and no more. Creates the target whose ProgId attribute matches,
//calls the command method with a reader over the message file, and prints the response.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Sage.Messaging;

namespace example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: example <ProgId> <command> <message file>");
                return 2;
            }

            Type targetType = typeof(abMiddleLayerTargets.ABCompanyTarget).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == args[0]);
            if (targetType == null)
            {
                Console.Error.WriteLine("No target has the ProgId " + args[0] + ".");
                return 1;
            }

            object target = Activator.CreateInstance(targetType);
            IMessageTypeDescriptorReader reader = new MessageTypeDescriptorReader(File.ReadAllText(args[2]));
            Console.WriteLine(targetType.GetMethod(args[1]).Invoke(target, new object[] { reader }));
            return 0;
        }
    }
}
