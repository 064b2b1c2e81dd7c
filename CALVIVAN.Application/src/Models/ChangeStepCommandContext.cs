/*
 * Carries a requested wizard step index, a cancel flag and a callback that RaiseCompleted invokes;
 * IsForward and IsBackward compare the requested index with the current one.
 */
using System;

namespace CALVIVAN.Application.Models
{
    public class ChangeStepCommandContext
    {
        public int Step { get; set; }
        public Action<ChangeStepCommandContext> Completed { get; set; }
        public bool Cancel { get; set; }
        public bool IsNext { get; set; }

        public void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this);
            }
        }

        public bool IsForward(int currentStep)
        {
            return Step > currentStep;
        }

        public bool IsBackward(int currentStep)
        {
            return currentStep > Step;
        }
    }
}
