/*
 * Pairs a server config ID with its raw config bytes.
 */
using UnityEngine;

namespace Rebar.Sauron {
public class AppConfig {
    public long appConfigID;
    public byte[] appConfigData;

    public AppConfig(long id, byte[] data) {
        appConfigID = id;
        appConfigData = data;
    }
}
}
