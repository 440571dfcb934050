/*
 * Data object carrying the public key that goes with OTP validation.
 */
namespace CynoLia.Client {
    public class ValidateOtpRequest {
        public string PublicKey { get; set; }
    }
}
