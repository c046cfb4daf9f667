/*
 * Receives each countdown tick with the remaining time and returns a task.
 */
using System.Threading.Tasks;

namespace OneLineDrawingDuel.Model
{
    internal interface ITimerCountDownCallback
    {
        Task Tick(int timeLeft);
    }
}
