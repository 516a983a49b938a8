using System;
using Snitch.Core.Abstractions;

namespace Snitch.Core.Web.Request {
    [Serializable]
    public class SpeedTestRequest : IRequestData {
        public byte[] data { get; set; }

        /// <summary>
        /// Fills a default 576-byte payload with random bytes.
        /// </summary>
        public SpeedTestRequest() {
            Random rnd = new Random();
            data = new byte[576];

            for (int i = 0; i < data.Length; i++) {
                // Next(255) returns 0 to 254, so a byte value of 255 never appears.
                data[i] = (byte)rnd.Next(255);
            }
        }


        /// <summary>
        /// The payload is exactly size bytes. Zero gives an empty array, and a negative size throws
        /// when the array is allocated.
        /// </summary>
        public SpeedTestRequest(int size) {
            Random rnd = new Random();
            data = new byte[size];

            for (int i = 0; i < data.Length; i++) {
                data[i] = (byte)rnd.Next(255);
            }
        }
    }
}
