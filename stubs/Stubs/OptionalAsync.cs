// Stand-in for Optional.Async's extensions (not served here): only the async MatchAsync, FlatMapAsync
// and MapAsync overloads the custom action calls, on Optional's Option<T, TException>.
using System;
using System.Threading.Tasks;

namespace Optional.Async.Extensions
{
    public static class OptionAsyncExtensions
    {
        public static Task<TResult> MatchAsync<T, TException, TResult>(this Option<T, TException> option,
            Func<T, Task<TResult>> some, Func<TException, Task<TResult>> none)
        {
            return option.Match(some, none);
        }

        public static async Task<TResult> MatchAsync<T, TException, TResult>(this Task<Option<T, TException>> optionTask,
            Func<T, Task<TResult>> some, Func<TException, Task<TResult>> none)
        {
            // These awaits resume on the captured context; Optional.Async's own do not by default.
            return await (await optionTask).Match(some, none);
        }

        public static Task<Option<TResult, TException>> FlatMapAsync<T, TException, TResult>(
            this Option<T, TException> option, Func<T, Task<Option<TResult, TException>>> mapping)
        {
            return option.Match(mapping, exception => Task.FromResult(Option.None<TResult, TException>(exception)));
        }

        public static async Task<Option<TResult, TException>> MapAsync<T, TException, TResult>(
            this Task<Option<T, TException>> optionTask, Func<T, Task<TResult>> mapping)
        {
            return await (await optionTask).Match(
                async value => Option.Some<TResult, TException>(await mapping(value)),
                exception => Task.FromResult(Option.None<TResult, TException>(exception)));
        }
    }
}
