/*
 * Pairs a task's success flag with its value. Value can still carry a message when Result is
 * false, as the upload failures in the tests show.
 */
namespace Aurelia.Interface
{
    /// <summary>
    /// 任务的结果：是否成功，以及返回的值
    /// </summary>
    public class BooleanArgs<T>
    {
        public BooleanArgs(bool result, T value)
        {
            Result = result;
            Value = value;
        }

        public bool Result { get; private set; }

        public T Value { get; private set; }
    }
}
