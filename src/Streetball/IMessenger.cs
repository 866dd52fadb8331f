/*
 * Declares numbered-channel messaging: a readiness check, typed and raw receive, typed send, and
 * channel subscription.
 */
namespace Streetball {
  public interface IMessenger {

    bool IsReady();

    T Receive<T>(uint channel) where T : class;

    NetPacket Receive(uint channel);

    void Send<T>(uint channel, T body) where T : class;

    void Subscribe(uint channel);
  }
}
