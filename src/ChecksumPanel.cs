/*
 * Fills the checksum panel when it is activated. It computes the downloaded bundles' checksums, a
 * combined checksum over them and a checksum of the application files. It writes the two summary
 * values into text fields and rebuilds one box per bundle under a holder. Boxes from the previous
 * activation are destroyed first, so activating again does not stack duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using com.telbeno.cabinet;

public class ChecksumPanel : OperatorPanel
{
    [Header("General Checksum")]
    [SerializeField]
    private TextMeshProUGUI combinedChecksum;
    [SerializeField]
    private TextMeshProUGUI localFilesChecksum;
    
    [Header("Bundles Checksum")]
    [SerializeField]
    private GameObject bundleBoxPrefab;
    [SerializeField]
    private Transform bundleBoxHolder;
    
    void OnEnable()
    {
        
    }

    public override void Activate()
    {
        base.Activate();
        var bundlesChecksum = ChecksumUtil.downloadedBundlesChecksum();
        var combinedBundlesChecksum = ChecksumUtil.combinedChecksum(bundlesChecksum);
        var localFilesChecksum = ChecksumUtil.allApplicationFilesChecksum();
        combinedChecksum.text = combinedBundlesChecksum;
        this.localFilesChecksum.text = localFilesChecksum;
        CreateBundlesChecksumBoxes(bundlesChecksum);
    }

    private void CreateBundlesChecksumBoxes(HashSet<string> downloadedBundlesChecksum)
    {
        ClearActiveBundleBoxes();
        var bundleChecksums = downloadedBundlesChecksum.ToList();
        for (int i = 0; i < bundleChecksums.Count; i++)
        {
            // Each entry is expected as two parts joined by '|', shown on two lines; an entry
            // without '|' makes info[1] throw.
            var info = bundleChecksums[i].Split('|');
            var checksumBox = Instantiate(bundleBoxPrefab, bundleBoxHolder);
            checksumBox.GetComponentInChildren<TextMeshProUGUI>().text = info[0] + "\n" + info[1];
            checksumBox.SetActive(true);
        }
    }

    private void ClearActiveBundleBoxes()
    {
        foreach (Transform child in bundleBoxHolder)
        {
            // Only active children are destroyed; inactive children of the holder are left in
            // place.
            if (child.gameObject.activeSelf)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
