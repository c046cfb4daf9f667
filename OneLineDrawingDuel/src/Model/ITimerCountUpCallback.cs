/*
 * Receives each count-up tick with the elapsed milliseconds and returns a task.
 */
using System.Threading.Tasks;

namespace OneLineDrawingDuel.Model
{
    internal interface ITimerCountUpCallback
    {
        Task Tick(int elapsedMSec);
    }
}
