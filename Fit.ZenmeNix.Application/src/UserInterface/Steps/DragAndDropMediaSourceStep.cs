/*
 * Holds the directory given at construction and passes it to its view component under the name
 * directory. It adds nothing else to the base step.
 */
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using System.IO;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class DragAndDropMediaSourceStep : Step
    {
        private DirectoryInfo fDirectory;

        public DragAndDropMediaSourceStep(DirectoryInfo directory)
        {
            fDirectory = directory;
        }

        public override object GetComponentArgs()
        {
            return new { directory = fDirectory };
        }
    }
}
