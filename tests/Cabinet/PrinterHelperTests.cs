/*
 * Checks PrinterHelper against the cabinet model. One test fills the site config, the next jackpot
 * voucher token and a last play summary, then reads back the ticket configureLastTicket stores.
 * The other prints a ticket of zero amount, catches the failure event through a callback on the
 * cabinet's IO events and passes it to a state's common IO handler. Each test puts the model
 * values it changed back in a finally block.
 */
using System;
using com.telbeno.cabinet;
using com.telbeno.cabinet.fsm;
using com.telbeno.cabinet.network;
using com.telbeno.common.io;
using com.telbeno.common.model;
using Xunit;
using Cab = com.telbeno.cabinet.Cabinet;

namespace Program.Tests.Cabinet
{
    public class PrinterHelperTests
    {
        [Fact]
        public void AJackpotTicketIsPrintedOnTheFullPaperTemplate()
        {
            CabinetFixture.Start();
            var site = Cab.model.currentSiteConfig.Value;
            // Site fields are filled so the ticket has site data to build from; the previous
            // config is saved above and restored below.
            Cab.model.currentSiteConfig.Value = new SiteConfigAnswer { site_name = "Site", site_city = "City", site_state = "ST", site_zip = "1", charity_name = "Charity" };
            Cab.model.nextJackpotVoucherToken.Value = 77;
            Cab.model.lastPlaySummary.Value = new GamePlaySummary { print_jackpot_ticket = 1, balance = new[] { 0, 5000, 15000 } };
            try
            {
                // configureLastTicket returns whether it built a ticket, then leaves it in
                // lastTicketPrinted.
                Assert.True(PrinterHelper.configureLastTicket(TicketType.JACKPOT));

                // The ticket the printer is handed: the printer takes its layout plus one as the
                // template, 1 being the full-paper ticket.
                var ticket = Cab.model.lastTicketPrinted.Value;
                Assert.Equal(TicketType.JACKPOT, ticket.type);
                Assert.Equal(TicketLayout.FULL_PAPER, ticket.layout);
            }
            finally
            {
                Cab.model.currentSiteConfig.Value = site;
                Cab.model.lastPlaySummary.Value = null;
                Cab.model.lastTicketPrinted.Value = Cab.model.lastJackpotTicketPrinted.Value = null;
            }
        }

        [Fact]
        public void ATicketOfNoAmountIsRefusedWithAnEventTheStatesTakeWithoutAPrinterStatus()
        {
            CabinetFixture.Start();
            IOEvent? refused = null;
            // IOEvent is a struct, so the captured event is held in a nullable and read through
            // Value; only TICKET_PRINT_FAIL events are kept.
            Action<IOEvent> take = e => { if (e.EventType == IOEventType.TICKET_PRINT_FAIL) refused = e; };
            Cab.ioEvents.registerCallback(take);
            try
            {
                Cab.model.lastTicketPrinted.Value = new TicketInfo { type = TicketType.CASHOUT, amountInCents = 0 };
                PrinterHelper.printLastTicket();
                Assert.True(CabinetFixture.RunUntil(() => refused != null));
                // The refusal carries no data, unlike a printer failure.
                Assert.Null(refused.Value.Data);

                // The states' common handler casts a failed print's data to the printer's status.
                Cab.FSM.GetComponent<CabinetCashoutBehaviour>().handleCommonIOEvents(refused.Value);
            }
            finally
            {
                // Unregistered so later tests' IO events no longer reach this callback.
                Cab.ioEvents.unregisterCallback(take);
                Cab.model.lastTicketPrinted.Value = null;
            }
        }
    }
}
