/*
 * Runs network diagnostics against the host of the configured server URL and shows an embedded
 * browser page. Ping, trace and info each clear the text field and hand callbacks to NetworkUtils.
 * Those callbacks log each line and, under a lock on a shared queue, enqueue a UI action rather
 * than touching the UI directly. Update drains that queue, one action per frame. The browser is
 * started when the component is enabled, and stopped with its instance destroyed when it is
 * disabled.
 */
using UnityEngine;

using UnityEngine.UI;

using System.Diagnostics;


using System.Collections.Generic;


using System.Net.NetworkInformation;

using com.telbeno.cabinet;

using com.telbeno.cabinet.network;

using com.telbeno.common.log;

using Debug = UnityEngine.Debug;



public class NetworkPanel : OperatorPanel

{
	public Button pingButton;

	public Button traceButton;

	public Button infoButton;

	public Button refreshButton;

	public Text textField;

	public ChromiumManager browser;
	public ChromiumGUI browserGui;
    /// <summary>
    /// Shared between the NetworkUtils callbacks and Update, and every access to it happens inside
    /// a lock on the queue itself.
    /// </summary>
    private Queue<System.Action> invokeLaterInMainThread = new Queue<System.Action>();

	private static readonly ILog logger = LoggerFactory.getLogger(typeof(NetworkPanel));

	public void OnEnable()
	{
		browser.StartBrowser();
	}

    public void OnDisable()
    {
        browser.StopBrowser();
		browserGui.destroyCefInstance();
    }

    public void enableButtons(bool enable)
    {
        pingButton.interactable = enable;
        traceButton.interactable = enable;
        infoButton.interactable = enable;
        refreshButton.interactable = enable;
    }

    /// <summary>
    /// Uri.Host drops the scheme, port and path, and the System.Uri constructor throws when the
    /// stored value is not a valid absolute URI.
    /// </summary>
    private string hostname()
    {
        return new System.Uri(Cabinet.model.serverUrl.Value).Host;
    }

    public void OnPingClick()
    {
        textField.text = "";
        enableButtons(false);
        // The buttons stay disabled until the completion callback queues their re-enabling, which
        // runs only after every output line queued before it.
        NetworkUtils.Ping.ping(hostname(), delegate (string text)
            {
                logger.DEBUG(LogCategory.NETWORK, text);
                lock (invokeLaterInMainThread) invokeLaterInMainThread.Enqueue(delegate ()
                {
                    textField.text += text + "\r\n";
                });
            },
            delegate ()
            {
                lock (invokeLaterInMainThread) invokeLaterInMainThread.Enqueue(delegate ()
                {
                    enableButtons(true);
                });
            }
            );

    }

	public void OnTraceClick()
	{
		textField.text = "";
        enableButtons(false);
        NetworkUtils.Trace.trace(hostname(), delegate (string text)
            {
                logger.DEBUG(LogCategory.NETWORK, text);
                lock (invokeLaterInMainThread) invokeLaterInMainThread.Enqueue(delegate ()
                {
                    textField.text += text + "\r\n";
                });
            },
            delegate ()
            {
                lock (invokeLaterInMainThread) invokeLaterInMainThread.Enqueue(delegate ()
                {
                    enableButtons(true);
                });
            }
            );
    }
	public void OnRefreshClick()
	{
        enableButtons(false);
		browserGui.cefInstance.Eval("window.location.href = 'https://www.fast.com/';");
        enableButtons(true);
	}


	public void Update()
	{
	   // Only the dequeue is done under the lock, and the action runs outside it, so callback
	   // threads wait only for the queue operation and not for the UI update.
	   System.Action action = null;
	   lock (invokeLaterInMainThread)
	   {
	       if (invokeLaterInMainThread.Count > 0)
	       {
	           action = invokeLaterInMainThread.Dequeue();
	       }
	   }
	   if (action != null)
        {
            action.Invoke();
        }
	}
	public void OnInfoClick()
	{
		textField.text = "";

        // Unlike ping and trace, no completion callback is passed here and the buttons are left as
        // they are.
        NetworkUtils.NetworkInfo.info((text) =>
        {
            logger.DEBUG(LogCategory.NETWORK, text);
            lock (invokeLaterInMainThread) invokeLaterInMainThread.Enqueue(() =>
            {
                textField.text += text + "\r\n";
				
			});
       });
   }
}
