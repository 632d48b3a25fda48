/*
 * Immutable result of an evaluation, made only through the two static factories because the
 * constructor is private: None gives a status with no payload, and Send gives a Qs572 payload with
 * a status.
 */
namespace NORRIDOR.Velveno.Core.Classes
{
    public sealed class GpsInterferenceEvaluationResult
    {
        public string Qs572Payload { get; private set; }
        public string Status { get; private set; }
        /// <summary>
        /// An empty string counts as no payload, the same as null.
        /// </summary>
        public bool HasPayload { get { return !string.IsNullOrEmpty(Qs572Payload); } }

        private GpsInterferenceEvaluationResult(string qs572Payload, string status)
        {
            Qs572Payload = qs572Payload;
            Status = status;
        }

        public static GpsInterferenceEvaluationResult None(string status)
        {
            return new GpsInterferenceEvaluationResult(null, status);
        }

        public static GpsInterferenceEvaluationResult Send(string qs572Payload, string status)
        {
            return new GpsInterferenceEvaluationResult(qs572Payload, status);
        }
    }
}
