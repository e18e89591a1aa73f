// Draws one account (json: a DarkorbitUser) on the canvas whose id is name: its map, scaled to the
// canvas's width, its name and state, and the ship's position on it. A canvas not yet in the page
// is skipped.
window.DrawOnBigCanvas = (name, json) => {
    const canvas = document.getElementById(name);
    if (!canvas) {
        return;
    }

    const account = JSON.parse(json);
    // Accounts that come without a size get the default that MinimapModules.GetSize gives.
    const mapX = account.MapX || 21100;
    const mapY = account.MapY || 13100;

    canvas.width = canvas.parentElement.clientWidth || 300;
    canvas.height = canvas.width * mapY / mapX;

    const context = canvas.getContext('2d');
    context.fillStyle = 'rgba(0, 0, 0, 0.6)';
    context.fillRect(0, 0, canvas.width, canvas.height);
    context.strokeStyle = '#0cab62';
    context.strokeRect(0, 0, canvas.width, canvas.height);
    context.fillStyle = '#ffffff';
    context.font = '14px sans-serif';
    context.fillText(account.MapName + (account.State ? ' - ' + account.State : ''), 8, 20);

    context.fillStyle = '#0cab62';
    context.beginPath();
    context.arc(account.PositionX / mapX * canvas.width, account.PositionY / mapY * canvas.height, 4, 0, 2 * Math.PI);
    context.fill();
};
