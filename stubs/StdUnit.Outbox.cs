// Stand-in for the StdUnit.Outbox package, which no registry serves here.
// Only the members that src/ calls; the outbox is kept in memory.
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using StdUnit.Zero.Core;

namespace StdUnit.Outbox
{
    /// <summary>One recorded event: its type and its payload as JSON.</summary>
    public record OutboxEvent(Guid Id, string EventType, string Payload, DateTimeOffset CreatedAt);
}

namespace StdUnit.Outbox.Core
{
    public interface IOutboxBiz
    {
        Task<FSharpResult<OutboxEvent, IDomainErr>> PostAsync(string eventType, object payload);
    }

    public class InMemoryOutboxBiz : IOutboxBiz
    {
        public List<OutboxEvent> Events { get; } = new();

        public Task<FSharpResult<OutboxEvent, IDomainErr>> PostAsync(string eventType, object payload)
        {
            var evt = new OutboxEvent(Guid.NewGuid(), eventType, JsonConvert.SerializeObject(payload), DateTimeOffset.UtcNow);
            Events.Add(evt);
            return Task.FromResult(evt.ZOk());
        }
    }
}
