/*
 * Neither member wraps its result in ResponseDto, and both require a cancellation token.
 */
using System.Dynamic;

namespace Solvono.Business.Abstract
{
    public interface IUserTimeZone
    {
        public Task<Object> GetTimeZonesWithFormattedNames( CancellationToken cancellationToken);
        public Task<ExpandoObject> TestConversions(string usertimezone, CancellationToken cancellationToken);
    }
}
