/*
 * Tracks this client's distribution number and distribution size, each set or removed on its own,
 * and notes when the pair as a whole turns complete or incomplete. Each setter compares Complete
 * before and after its change and raises a pending flag only on a flip; reading StatusChanged
 * returns that flag and clears it.
 */
namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// dataClientConfig contains the necessary configs for the client
  /// </summary>
  class dataClientConfig
  {
    /// <summary>
    /// Size and number hold -1 while unset; the separate flags, not the -1, decide Complete and
    /// what ToString prints.
    /// </summary>
    int _iMyDistributionSize;
    private bool _bSizeSet;
    int _iMyDistributionNr;
    private bool _bDistributionSet;
    bool _bStatusChanged;

    public dataClientConfig()
    {
      _bSizeSet = false;
      _bDistributionSet = false;
      _iMyDistributionSize = -1;
      _iMyDistributionNr = -1;
      _bStatusChanged = false;
    }

    public int MyDistributionSize
    {
      get { return _iMyDistributionSize; }
    }

    public int MyDistribution
    {
      get { return _iMyDistributionNr; }
    }
    public bool Complete
    {
      get { return _bSizeSet && _bDistributionSet; }
    }

    public void SetDistributionSize(int iDistributionSize)
    {
      bool bWasComplete = Complete;
      _iMyDistributionSize = iDistributionSize;
      _bSizeSet = true;
      // For example, with the number already set, the first size call flips Complete to true and
      // raises the flag, while a later call with another size keeps it true and raises nothing.
      if (bWasComplete != Complete)
        _bStatusChanged = true;
    }

    public void RemoveDistributionSize()
    {
      bool bWasComplete = Complete;
      _iMyDistributionSize = -1;
      _bSizeSet = false;
      if (bWasComplete != Complete)
        _bStatusChanged = true;
    }
    public void SetDistribution(int iDistribution)
    {
      bool bWasComplete = Complete;
      _iMyDistributionNr = iDistribution;
      _bDistributionSet = true;
      if (bWasComplete != Complete)
        _bStatusChanged = true;
    }

    public void RemoveDistribution()
    {
      bool bWasComplete = Complete;
      _iMyDistributionNr = -1;
      _bDistributionSet = false;
      if (bWasComplete != Complete)
        _bStatusChanged = true;
    }

    public bool StatusChanged 
    {
      get
      {
        bool bReturn = _bStatusChanged;
        _bStatusChanged = false;
        return bReturn;
      }
    }

    public override string  ToString()
    {
      return string.Format("dataClientConfig MyDistribution {{{0}}} MyDistributionSize{{{1}}}", 
        _bDistributionSet ? _iMyDistributionNr.ToString() : "Not set", 
        _bSizeSet ? _iMyDistributionSize.ToString() : "Not set");
    }
  }
}
