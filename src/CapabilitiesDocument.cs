/*
 * Holds layer metadata built from a source string and turns its map URL into a Uri.
 */
using System;

public class CapabilitiesDocument
{
  private LayerMetadata metadata;

  public CapabilitiesDocument(string source) => this.metadata = new LayerMetadata(source, this);

  public LayerMetadata GetSource() => this.metadata;

  public Uri GetUri() => new Uri(this.metadata.GetMapUrl());
}
