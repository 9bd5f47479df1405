/*
 * Resolves relative addresses against the base helper's update info address.
 */
using System;

using Valraria.Updater;


internal class UpdateUriBuilder : Valraria.Updater.UpdateAddressHelper
{
    public UpdateUriBuilder(string updateServerUri) : base(updateServerUri)
    {
    }

    public Uri ResolveAddress(string uri)
    {
        return new Uri(this.UpdateInfoUri, uri);
    }
}
